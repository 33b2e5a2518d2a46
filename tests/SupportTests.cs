/*
 * Tests three helpers: the extension-to-icon mapping of ImageManager, the Diff helpers of
 * XmlDataServiceHelper, and the locked get and set of RwLock.
 */
using System;
using Seagull.Librarian.Core.Drawing;
using Xunit;

namespace Seagull.Librarian.Core.Tests
{
	public class SupportTests
	{
		[Fact]
		public void ImageManagerMapsUnknownExtensionToDefault()
		{
			bool existed;
			// Looking up ".unknown" the first time returns the given default File and reports that
			// it did not exist. The second lookup uses other case and a different default, and
			// still returns File with existed true. So the first call recorded the mapping, and
			// lookup ignores case.
			Assert.Equal(ImageManager.Images.File, ImageManager.GetIconIndex(".unknown", ImageManager.Images.File, out existed));
			Assert.False(existed);
			Assert.Equal(ImageManager.Images.File, ImageManager.GetIconIndex(".UNKNOWN", ImageManager.Images.Drive, out existed));
			Assert.True(existed);

			Assert.NotNull(ImageManager.GetMenuImage(ImageManager.Images.DirectoryDeleted));
		}

		/// <summary>
		/// Diff removes the other value's text from this one, and Equals compares by Value.
		/// Together they let the test see whether Diff cleared or reduced an object.
		/// </summary>
		private class Text : IDifferable<Text>, IEquatable<Text>
		{
			public string Value;

			public void Diff(Text other)
			{
				Value = Value.Replace(other.Value, "");
			}

			public bool Equals(Text other)
			{
				return other != null && Value == other.Value;
			}
		}

		[Fact]
		public void DiffClearsEqualAndReducesDifferent()
		{
			Text same = new Text { Value = "a" };
			// Equal objects set the reference to null, while "ab" against "a" is reduced to "b".
			XmlDataServiceHelper.Diff(ref same, new Text { Value = "a" });
			Assert.Null(same);

			Text different = new Text { Value = "ab" };
			XmlDataServiceHelper.Diff(ref different, new Text { Value = "a" });
			Assert.Equal("b", different.Value);

			bool specified = true;
			// Values 1 and 2 differ, so the flag stays true. Equal values 2 and 2 clear it to
			// false.
			XmlDataServiceHelper.Diff(ref specified, true, 1, 2);
			Assert.True(specified);
			XmlDataServiceHelper.Diff(ref specified, true, 2, 2);
			Assert.False(specified);
		}

		private class Guarded : RwLock
		{
			private int _value;

			public int Value
			{
				get { return GetValueWithLock(ref _value); }
				set { SetValueWithLock(ref _value, value); }
			}
		}

		[Fact]
		public void RwLockGuardsGetAndSet()
		{
			Guarded guarded = new Guarded();
			guarded.Value = 3;
			Assert.Equal(3, guarded.Value);
			// After the set and the get return, the lock must be fully released.
			Assert.False(guarded.Lock.IsReaderLockHeld || guarded.Lock.IsWriterLockHeld);
		}
	}
}
