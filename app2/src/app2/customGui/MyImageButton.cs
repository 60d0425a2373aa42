using System;
using System.Drawing;
using System.IO;
using System.Windows.Forms;

using storageUtils;

namespace app2.customGui{

    /// <summary>
    /// Toolbar button showing an image from the service image folder. Without the image file
    /// it shows the file name instead and works the same.
    /// </summary>
    class MyImageButton : Button{

        public MyImageButton(string imageFileName){
            this.Size = new Size(56, 56);
            string imagePath = FileUtilsLib.loadImg(imageFileName);
            if(imagePath != null){
                this.Image = Image.FromFile(imagePath);
            }else{
                this.Text = Path.GetFileNameWithoutExtension(imageFileName);
            }
        }
    }
}
