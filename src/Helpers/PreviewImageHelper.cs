/*
 * Renders a placeholder bitmap that shows a file extension as centered text inside a thin gray
 * border. An off-screen Avalonia grid is built at the requested size and colored from the
 * application's theme resources. It is then laid out by hand and drawn into a RenderTargetBitmap.
 * Any exception yields a 1×1 bitmap instead of propagating.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Presenters;
using Avalonia.Layout;
using Avalonia.Media;
using Avalonia.Media.Imaging;
using Avalonia.Skia;

namespace AldeZa.Helpers;

public static class PreviewImageHelper
{
    public static Bitmap CreatePrevImgHdrExr(string imgExt, int width, int height)
    {
        try
        {
            int fontSize = 36;

            Grid rootGrid = new()
            {
                Width = width,
                Height = height
            };

            rootGrid.Classes.Add("imgBckg");

            Border border = new()
            {
                BorderBrush = Brushes.Gray,
                BorderThickness = new Thickness(0.5),

            };

            TextBlock extension = new()
            {
                Text = $".{imgExt}",
                FontSize = fontSize,
                FontWeight = FontWeight.Regular,
                HorizontalAlignment = HorizontalAlignment.Center,
                VerticalAlignment = VerticalAlignment.Center
            };

            // The null-forgiving access throws if there is no current Application, and the catch
            // then returns the 1×1 fallback.
            rootGrid.Bind(Panel.BackgroundProperty, Application.Current!.GetResourceObservable("ControlsBackground"));
            extension.Bind(TextBlock.ForegroundProperty, Application.Current!.GetResourceObservable("ForegroundBrush"));
            extension.Bind(TextBlock.BackgroundProperty, Application.Current!.GetResourceObservable("ControlsBackground"));

            rootGrid.Children.Add(border);
            rootGrid.Children.Add(extension);
            // The grid is never attached to a window, so measure and arrange must run here or it
            // would have no bounds to draw.
            rootGrid.Measure(new Size(width, height));
            rootGrid.Arrange(new Rect(0, 0, width, height));
            rootGrid.UpdateLayout();

            // Pixel size equals layout size, so at the default 96 DPI one layout unit becomes one
            // pixel.
            RenderTargetBitmap rtb = new RenderTargetBitmap(new PixelSize(width, height));
            rtb.Render(rootGrid);

            return rtb;
        }
        catch
        {
            return new RenderTargetBitmap(new PixelSize(1, 1));
        }
    }
}
