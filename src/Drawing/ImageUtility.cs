using System.Drawing;
using System.Drawing.Imaging;

namespace Seagull.Librarian.Core.Drawing
{
	/// <summary>
	/// Icon helpers for the image manager.
	/// </summary>
	internal static class ImageUtility
	{
		/// <summary>
		/// Returns a copy of the icon drawn at half its opacity.
		/// </summary>
		public static Icon CreateDimmedIcon(Icon icon)
		{
			using (Bitmap source = icon.ToBitmap())
			using (Bitmap dimmed = new Bitmap(source.Width, source.Height, PixelFormat.Format32bppArgb))
			{
				ColorMatrix matrix = new ColorMatrix();
				matrix.Matrix33 = 0.5f;
				using (ImageAttributes attributes = new ImageAttributes())
				using (Graphics g = Graphics.FromImage(dimmed))
				{
					attributes.SetColorMatrix(matrix);
					g.DrawImage(source, new Rectangle(0, 0, source.Width, source.Height), 0, 0, source.Width, source.Height, GraphicsUnit.Pixel, attributes);
				}
				return Icon.FromHandle(dimmed.GetHicon());
			}
		}
	}
}
