/*
 * Builds one ImageList, on first use, from the image resources named after the members of
 * ImageKey, so a bar item can find its image by that name.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using Leap.Timesheet.ObjectModel;
using Leap.Timesheet.Shell.Properties;

namespace Leap.Timesheet.Shell
{
    /// <summary>
    /// The images of the bars, keyed by their resource names.
    /// </summary>
    public static class ImageFactory
    {
        static ImageList _imageList;

        public static ImageList ImageList
        {
            get
            {
                if (_imageList == null)
                {
                    // 32-bit colour depth keeps the images' alpha channel.
                    _imageList = new ImageList { ColorDepth = ColorDepth.Depth32Bit };
                    foreach (string name in Enum.GetNames(typeof(ImageKey)))
                    {
                        var image = Resources.ResourceManager.GetObject(name, Resources.Culture) as Image;
                        // A name with no resource, or with a resource that is not an image, gets
                        // no entry.
                        if (image != null)
                        {
                            _imageList.Images.Add(name, image);
                        }
                    }
                }
                return _imageList;
            }
        }
    }
}
