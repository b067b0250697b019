/*
 * Defines the video sources a video element can bind to: an abstract base with factory methods and
 * three subclasses that hold a URI, a file path or a resource path as bindable string properties.
 * The type converter lets XAML set a source from a string and chooses between URI and resource by
 * parsing it.
 */
using System;
using Xamarin.Forms;

namespace TalveTia.Utils
{
    /// <summary>
    /// Routes XAML string values for this type through VideoSourceConverter.
    /// </summary>
    [TypeConverter(typeof(VideoSourceConverter))]
    public abstract class VideoSource : Element
    {
        public static VideoSource FromUri(string uri)
        {
            return new UriVideoSource { Uri = uri };
        }

        
        public static VideoSource FromFile(string file)
        {
            return new FileVideoSource { File = file };
        }

        public static VideoSource FromResource(string path)
        {
            return new ResourceVideoSource { Path = path };
        }
    }

    public class UriVideoSource : VideoSource
    {
        public static readonly BindableProperty UriProperty =
            BindableProperty.Create(nameof(Uri), typeof(string), typeof(UriVideoSource), default(string), BindingMode.OneWay);

        public string Uri
        {
            get => (string)GetValue(UriProperty);
            set => SetValue(UriProperty, value);
        }
    }

    public class FileVideoSource : VideoSource
    {
        public static readonly BindableProperty FileProperty =
            BindableProperty.Create(nameof(File), typeof(string), typeof(FileVideoSource), default(string), BindingMode.OneWay);

        public string File
        {
            get => (string)GetValue(FileProperty);
            set => SetValue(FileProperty, value);
        }
    }

    public class ResourceVideoSource : VideoSource
    {
        public static readonly BindableProperty PathProperty = BindableProperty.Create(nameof(Path), typeof(string), typeof(ResourceVideoSource), default(string), BindingMode.OneWay);

        public string Path
        {
            get => (string)GetValue(PathProperty);
            set => SetValue(PathProperty, value);
        }
    }
    
    public class VideoSourceConverter : TypeConverter
    {
        public override object ConvertFromInvariantString(string value)
        {
            // Null, empty or whitespace input throws instead of producing a source.
            if (string.IsNullOrWhiteSpace(value))
                throw new InvalidOperationException("Cannot convert null or whitespace to ImageSource");

            Uri uri;
            // An absolute URI with a scheme such as http becomes a UriVideoSource; relative text
            // such as "video.mp4" or a file URI becomes a ResourceVideoSource, and the converter
            // never produces a FileVideoSource.
            return Uri.TryCreate(value, UriKind.Absolute, out uri) && uri.Scheme != "file"
                ? VideoSource.FromUri(value)
                : VideoSource.FromResource(value);
        }
    }
}
