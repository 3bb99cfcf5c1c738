/*
 * A XAML markup extension that returns the localized string for Key from Lang.Get when the markup
 * is loaded.
 */
using System;

using System.Windows.Markup;



namespace ImageTrim.Localization {

    [MarkupExtensionReturnType(typeof(string))]

    public sealed class Tr : MarkupExtension {

        public Tr() {

        }

        public Tr(string key) {

            Key = key;

        }

        [ConstructorArgument("key")]

        public string Key { get; set; }

        public override object ProvideValue(IServiceProvider serviceProvider) {

            return Lang.Get(Key);

        }

    }

}
