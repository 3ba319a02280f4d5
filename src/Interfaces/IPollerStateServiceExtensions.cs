/*
 * Extension methods that store and load a typed state object as XML through the poller state
 * service's read and write streams.
 */
using System;
using System.IO;
using System.Linq;
using ValteMex.Orion.Common;

namespace ValteMex.Orion.Pollers.Framework
{
    public static class IPollerStateServiceExts
    {

        public static T GetState<T>(this IPollerStateService service, T defaultValue)
        {
            using (Stream stream = service.OpenRead())
            {
                // A null read stream means there is no stored state, so the caller's default is
                // returned without deserializing. Otherwise the XML is read with no extra known
                // types.
                if (stream == null)
                {
                    return defaultValue;
                }

                return SerializationHelper.FromXmlStream<T>(stream, Enumerable.Empty<Type>());
            }
        }

        public static void SetState<T>(this IPollerStateService service, T value)
        {
            using (Stream stream = service.OpenWrite())
            {
                SerializationHelper.ToXmlStream(value, Enumerable.Empty<Type>(), false, stream);
            }
        }

    }

}
