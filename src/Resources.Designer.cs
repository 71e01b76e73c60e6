namespace App.Layers
{
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "18.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    internal class Resources
    {

        private static global::System.Resources.ResourceManager resourceMan;

        private static global::System.Globalization.CultureInfo resourceCulture;

        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal Resources()
        {
        }

        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Resources.ResourceManager ResourceManager
        {
            get
            {
                if ((resourceMan == null))
                {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("A.L", typeof(Resources).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }

        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Globalization.CultureInfo Culture
        {
            get
            {
                return resourceCulture;
            }
            set
            {
                resourceCulture = value;
            }
        }

        internal static global::System.Drawing.Bitmap FunModeImage()
        {
            object obj = ResourceManager.GetObject("FunMode", resourceCulture);
            return ((global::System.Drawing.Bitmap)(obj));
        }

        internal static global::System.Drawing.Bitmap LogoImage()
        {
            object obj = ResourceManager.GetObject("icon2b_logo", resourceCulture);
            return ((global::System.Drawing.Bitmap)(obj));
        }
        internal static string LicenseText()
        {
            return ResourceManager.GetString("LICENSE", resourceCulture);
        }

        internal static string ReadmeText()
        {
            return ResourceManager.GetString("README", resourceCulture);
        }

        internal static global::System.Drawing.Bitmap SettingIcon()
        {
            object obj = ResourceManager.GetObject("setting_icon", resourceCulture);
            return ((global::System.Drawing.Bitmap)(obj));
        }

        internal static global::System.Drawing.Bitmap ToggleOffImage()
        {
            object obj = ResourceManager.GetObject("toggle_off", resourceCulture);
            return ((global::System.Drawing.Bitmap)(obj));
        }

        internal static global::System.Drawing.Bitmap ToggleOnImage()
        {
            object obj = ResourceManager.GetObject("toggle_on", resourceCulture);
            return ((global::System.Drawing.Bitmap)(obj));
        }
    }
}
