/*
 * XAML markup extension that looks up a resource string by key in the thread's current UI culture,
 * once, when the markup loads; later language changes do not update it.
 */
using GestureMuteAlert.Properties;
using System;
using System.Threading;
using System.Windows.Markup;

namespace GestureMuteAlert.Utils
{
    public class LocExtension : MarkupExtension
    {
        public LocExtension(string key)
        {
            Key = key;
        }

        public string Key { get; set; }

        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            return StringResources.ResourceManager.GetString(Key, Thread.CurrentThread.CurrentUICulture);
        }
    }
}
