using System.ComponentModel;
using System.Drawing;
using System.Globalization;
using System.Resources;
using App.Resources;

namespace CurveTools
{
    /// <summary>
    /// 强类型资源类，用于读取图像资源
    /// </summary>
    [System.CodeDom.Compiler.GeneratedCode("System.Resources.Tools.StronglyTypedResourceBuilder", "17.0.0.0")]
    [System.Diagnostics.DebuggerNonUserCode]
    internal class ImageResources
    {
        private static ResourceManager resourceMan;
        private static CultureInfo resourceCulture;

        internal ImageResources()
        {
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        internal static ResourceManager ResourceManager
        {
            get
            {
                if (resourceMan == null)
                {
                    resourceMan = new ResourceManager("\u00A0.•", typeof(ImageResources).Assembly);
                }
                return resourceMan;
            }
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        internal static CultureInfo Culture
        {
            get { return resourceCulture; }
            set { resourceCulture = value; }
        }

        internal static Bitmap ResourceBitmap1()
        {
            return (Bitmap)ResourceManager.GetObject(StringTable.GetCachedString461(), resourceCulture);
        }

        internal static Bitmap ResourceBitmap2()
        {
            return (Bitmap)ResourceManager.GetObject(StringTable.GetCachedString462(), resourceCulture);
        }

        internal static Bitmap ResourceBitmap3()
        {
            return (Bitmap)ResourceManager.GetObject(StringTable.GetCachedString463(), resourceCulture);
        }

        internal static Bitmap ResourceBitmap4()
        {
            return (Bitmap)ResourceManager.GetObject(StringTable.GetCachedString464(), resourceCulture);
        }

        internal static Bitmap ResourceBitmap5()
        {
            return (Bitmap)ResourceManager.GetObject(StringTable.GetCachedString465(), resourceCulture);
        }

        internal static Bitmap ResourceBitmap6()
        {
            return (Bitmap)ResourceManager.GetObject(StringTable.GetCachedString466(), resourceCulture);
        }

        internal static Bitmap ResourceBitmap7()
        {
            return (Bitmap)ResourceManager.GetObject(StringTable.GetCachedString467(), resourceCulture);
        }
    }
}
