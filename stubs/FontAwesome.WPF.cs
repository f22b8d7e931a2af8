// SUSTITUTO (stand-in) de FontAwesome.WPF, que NuGet no sirve: ImageAwesome con Icon y Spin, dibujado
// como un hueco en blanco que gira mientras Spin es true.
using System;
using System.Windows;
using System.Windows.Markup;
using System.Windows.Media;
using System.Windows.Media.Animation;

[assembly: XmlnsDefinition("http://schemas.fontawesome.io/icons/", "FontAwesome.WPF")]

namespace FontAwesome.WPF
{
    public enum FontAwesomeIcon { None, Cog, Spinner }

    public class ImageAwesome : FrameworkElement
    {
        public static readonly DependencyProperty IconProperty =
            DependencyProperty.Register(nameof(Icon), typeof(FontAwesomeIcon), typeof(ImageAwesome));

        public static readonly DependencyProperty SpinProperty =
            DependencyProperty.Register(nameof(Spin), typeof(bool), typeof(ImageAwesome),
                new PropertyMetadata(false, (d, e) => ((ImageAwesome)d).Girar((bool)e.NewValue)));

        /// <summary>
        /// Icon is stored but never drawn: this stub renders nothing, whereas FontAwesome.WPF's
        /// ImageAwesome draws the chosen glyph.
        /// </summary>
        public FontAwesomeIcon Icon
        {
            get => (FontAwesomeIcon)GetValue(IconProperty);
            set => SetValue(IconProperty, value);
        }

        public bool Spin
        {
            get => (bool)GetValue(SpinProperty);
            set => SetValue(SpinProperty, value);
        }

        private void Girar(bool girar)
        {
            var giro = new RotateTransform();
            RenderTransformOrigin = new Point(0.5, 0.5);
            RenderTransform = giro;
            if (girar)
            {
                giro.BeginAnimation(RotateTransform.AngleProperty,
                    new DoubleAnimation(0, 360, TimeSpan.FromSeconds(1)) { RepeatBehavior = RepeatBehavior.Forever });
            }
        }
    }
}
