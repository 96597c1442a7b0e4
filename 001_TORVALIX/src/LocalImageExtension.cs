using System;
using System.Windows.Markup;
using System.Windows.Controls;
using System.Windows.Media.Imaging;
using TORVALIX.Configuration;

namespace TORVALIX
{
    /// <summary>
    /// XAML markup extension that loads an image from the application's resources at
    /// Images/{Path}/{platform}/{Key}.
    /// </summary>
    [MarkupExtensionReturnType(typeof(System.Windows.Controls.Image))]
    public class LocalImageExtension : MarkupExtension
    {
        string key = string.Empty;
        string path = string.Empty;

        public LocalImageExtension()
        {
        }

        public string Key
        {
            get 
            {
                return key;
            }
            set
            {
                key = value;      
            }
        }

        public string Path
        {
            get
            {
                return path;
            }
            set
            {
                path = value;
            }
        }

        public override object ProvideValue(IServiceProvider serviceProvider)
        {
             IProvideValueTarget service  = serviceProvider.GetService(typeof(IProvideValueTarget)) as IProvideValueTarget;
             object targetObject = service.TargetObject;    
            
             // platforms with custom graphics keep their images in a sub directory named after the platform
             string platformPath = string.Empty;
             if (Platform.Instance.HasCustomGraphics)
             {
                 platformPath = Platform.Instance.Name + "/";
             }

             Uri uri = new Uri("pack://application:,,,/Images/" + path + "/" + platformPath + key);                        
            BitmapImage bi = new BitmapImage(uri);

            // if the object we're setting the image on is an image source, return the bitmap image
            // other wise return an image control with the bitmap in it.
            var dependencyProperty = service.TargetProperty as System.Windows.DependencyProperty;
            // Returns the bitmap only when the target property is an ImageSource. Otherwise it
            // wraps the bitmap in an Image with Stretch None, so the image shows at its own size.
            if (dependencyProperty == null || dependencyProperty.PropertyType != typeof(System.Windows.Media.ImageSource))
            {
                return new Image() { Stretch = System.Windows.Media.Stretch.None, Source = bi };
            }
            else
            {
                return bi;
            }
        }
    }
}
