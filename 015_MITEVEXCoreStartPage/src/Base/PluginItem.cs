/*
 * Holds the display fields of one plugin tile, and on every read of Icon it looks up an icon image
 * by URL under the application base directory.
 */
using System;
using System.IO;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace MITEVEX.Core.StartPage.Base
{
    public class PluginItem
    {
        public int Id { get; set; }
        public String Name { get; set; }
        public String Title { get; set; }
        public String URL { get; set; }
        public Boolean IsInstalled { get; set; }
        public ImageSource Icon
        {
            get
            {
                // Lookup order: modules\URL\icon\icon.png, then images/URL taken as a file name,
                // then the relative ./images/1.png. Each get creates a new BitmapImage.
                string path = AppDomain.CurrentDomain.BaseDirectory + @"modules\" + URL + @"\icon\icon.png";
                if (File.Exists(path))
                {
                    return new BitmapImage(new Uri(path, UriKind.RelativeOrAbsolute));
                }
                string path2 = AppDomain.CurrentDomain.BaseDirectory + "images/" + URL;
                if (File.Exists(path2))
                {
                    return new BitmapImage(new Uri(path2, UriKind.RelativeOrAbsolute));
                }
                return new BitmapImage(new Uri("./images/1.png", UriKind.Relative));
            }
        }
        public ImageSource Download
        {
            get
            {
                // A fixed relative image, resolved against the application's base URI, and a new
                // BitmapImage is built on each get.
                return new BitmapImage(new Uri(@"images\download.png", UriKind.Relative));
            }
        }

    }

}
