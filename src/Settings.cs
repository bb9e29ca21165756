/*
 * Holds the program's user options as public fields with defaults, laid out so XmlSerializer can
 * read and write them through the public parameterless constructor.
 */
using System.Collections;
using System.Drawing;
using System.Windows.Forms;
using System.Xml.Serialization;

namespace MGES2
{
	public class Settings
	{
		public Point XY;
		public double MaxOpacity, MinOpacity;
		public bool AlwaysOnTop;
		public bool LockPosition;
		public bool AlwaysDesktopSearch;

		public int SleepTime;
		public int MaxHistorySize;

		/// <summary>
		/// ArrayList is untyped, so this attribute tells the serializer that its entries are string
		/// arrays.
		/// </summary>
		[XmlArrayItem(typeof(string[]))]
		public ArrayList ShortCutStrings;

		/// <summary>
		/// Declares this collection's entries as strings for serialization.
		/// </summary>
		[XmlArrayItem(typeof(string))]
		public AutoCompleteStringCollection TypedHistory;

		public string URL;

		public Settings()
		{
			XY = new Point(100, 100);

			MaxOpacity = 1.0;
			MinOpacity = 0.5;

			AlwaysOnTop         = true;
			LockPosition        = false;
			AlwaysDesktopSearch = false;

			ShortCutStrings = new ArrayList();
			TypedHistory    = new AutoCompleteStringCollection();

			SleepTime       = 5000;
			MaxHistorySize  = 20;

			URL             = "http://www.google.co.jp/search?hl=ja&ie=UTF-8&oe=UTF-8&q=";
		}
	}
}
