/*
 * Abstract base whose subclasses each report a plugin name.
 */
namespace ValteMex.Orion.Pollers.Framework
{
    public abstract class PollersPluginInfo
    {
        protected PollersPluginInfo()
        {
        }

        public abstract string PluginName { get; }
    }
}
