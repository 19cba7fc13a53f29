using System.Drawing;
using System.Windows.Forms;

namespace outlook2jira
{
    /// <summary>
    /// Turns an image into the IPictureDisp that a command bar button's Picture takes.
    /// </summary>
    internal class ConvertImage : AxHost
    {
        private ConvertImage() : base(null)
        {
        }

        public static stdole.IPictureDisp Convert(Image image)
        {
            return (stdole.IPictureDisp)GetIPictureDispFromPicture(image);
        }
    }
}
