/*
 * Builds a list header row: the image id becomes a background picture, and the name is drawn over
 * it as a white label.
 */
using Decal.Adapter;

using ACPlus.GUI;
using System.Drawing;

namespace ACPlus
{
    class Header : Container
    {
        public Header(string name, int image)
            : base("con" + name, 0, 0, 0, 20)
        {
            this.Add<Picture>(new Picture("picBackground", 0, 0, 0, 0, image, new Rectangle(0, 0, 280, 20)));
            this.Add<Label>(new Label("lblName", 8, 2, 0, -2, "Times New Roman", 16, Color.White, name));
        }
    }
}
