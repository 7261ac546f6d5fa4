// Stand-in for MoonPdfLib's MoonPdfPanel: shows every page of a PDF, one under another.
using Docnet.Core;
using Docnet.Core.Models;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace MoonPdfLib
{
    public class MoonPdfPanel : UserControl
    {
        private readonly StackPanel pagePanel = new StackPanel();

        public MoonPdfPanel()
        {
            Content = new ScrollViewer { Content = pagePanel };
        }

        /// <summary>
        /// Opens the file; a wrong or missing password of an encrypted file throws.
        /// </summary>
        public void OpenFile(string pdfFilename, string password = null)
        {
            using (var doc = DocLib.Instance.GetDocReader(pdfFilename, password, new PageDimensions(1080, 1920)))
            {
                pagePanel.Children.Clear();
                for (int i = 0; i < doc.GetPageCount(); i++)
                {
                    using (var page = doc.GetPageReader(i))
                    {
                        int width = page.GetPageWidth(), height = page.GetPageHeight();
                        var bitmap = BitmapSource.Create(width, height, 96, 96, PixelFormats.Bgra32, null, page.GetImage(), width * 4);
                        pagePanel.Children.Add(new Image { Source = bitmap, Stretch = Stretch.None });
                    }
                }
            }
        }
    }
}
