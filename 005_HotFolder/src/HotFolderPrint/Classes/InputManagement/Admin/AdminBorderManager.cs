using System;
using System.IO;
using System.Xml.Linq;
using System.Drawing;
using HotFolderPrint.Commons;
using TorteNia.Classes.Printers.Definitions;

namespace HotFolderPrint.Classes.InputManagement.Admin
{
	/// <summary>
	/// A thread-safe observable list of border pairs, loaded from and saved back to one XML file.
	/// </summary>
	public class AdminBorderManager : ThreadSafeObservableCollection<BorderParent>
	{
		/// <summary>
		/// The print size the file belongs to, or the root "size" attribute read from it, so that
		/// Save writes it back unchanged.
		/// </summary>
		string _size = string.Empty;
		FileInfo _BorderFile;

		/// <summary>
		/// Clears the list before parsing. A border entry that can't be read is left out; an
		/// unreadable file leaves the list empty.
		/// </summary>
		public void Load(FileInfo BorderFile, PSize printSize)
		{
			Clear();
			_size = ((int)printSize).ToString();

			// Saved so that Save writes to the same file later.
			_BorderFile = BorderFile;


			// Any missing element or attribute, or any bad number, throws: within a border entry
			// the entry is left out, otherwise the empty catch swallows it.
			try
			{
				if (_BorderFile.Exists == true)
				{
					XElement borders = XElement.Load(BorderFile.FullName);

					foreach (XElement border in borders.Elements("border"))
					{
						try
						{
							// Read from the root once per border.
							_size = borders.Attribute("size").Value;
							BorderParent parent = new BorderParent();
							parent.name = border.Element("name").Value;
							// RootDir is relative to the working directory, while the image files use
							// the XML file's own directory.
							parent.RootDir = new DirectoryInfo("./Borders/" + BorderFile.Directory.Name + "/" + parent.name);
							parent.enabled = System.Convert.ToBoolean(border.Element("enabled").Value);

							parent.Horizontal = new Border();
							parent.Horizontal.File = new FileInfo(BorderFile.DirectoryName + "/" + parent.name + "/" + border.Element("horizontal").Element("path").Value);
							// ToInt16 throws on values outside -32768 to 32767, even though the result
							// is stored as int.
							parent.Horizontal.width = System.Convert.ToInt16(border.Element("horizontal").Element("width").Value);
							parent.Horizontal.height = System.Convert.ToInt16(border.Element("horizontal").Element("height").Value);
							XElement alpha = border.Element("horizontal").Element("alpha");
							int x = System.Convert.ToInt16(alpha.Attribute("x").Value);
							int y = System.Convert.ToInt16(alpha.Attribute("y").Value);
							int width = System.Convert.ToInt16(alpha.Attribute("width").Value);
							int height = System.Convert.ToInt16(alpha.Attribute("height").Value);
							// The alpha rectangle is read from attributes, not child elements. Save
							// writes it the same way.
							parent.Horizontal.Alpha = new Rectangle(x, y, width, height);
							parent.Horizontal.Rotation = System.Convert.ToInt16(alpha.Attribute("rotation").Value);

							parent.Vertical = new Border();
							parent.Vertical.File = new FileInfo(BorderFile.DirectoryName + "/" + parent.name + "/" + border.Element("vertical").Element("path").Value);
							parent.Vertical.width = System.Convert.ToInt16(border.Element("vertical").Element("width").Value);
							parent.Vertical.height = System.Convert.ToInt16(border.Element("vertical").Element("height").Value);
							alpha = border.Element("vertical").Element("alpha");
							x = System.Convert.ToInt16(alpha.Attribute("x").Value);
							y = System.Convert.ToInt16(alpha.Attribute("y").Value);
							width = System.Convert.ToInt16(alpha.Attribute("width").Value);
							height = System.Convert.ToInt16(alpha.Attribute("height").Value);
							parent.Vertical.Alpha = new Rectangle(x, y, width, height);
							parent.Vertical.Rotation = System.Convert.ToInt16(alpha.Attribute("rotation").Value);

							Add(parent);
						}
						catch
						{
							// An entry that can't be read is passed over, so the ones after it load and a
							// later Save keeps them.
						}
					}
				}
			}
			catch
			{ }
		}

		/// <summary>
		/// Throws if Load never ran, because _BorderFile is null. Only the file name of each path
		/// is written, so images must sit in the border folder.
		/// </summary>
		public void Save()
		{
			XElement borders = new XElement("borders");
			borders.Add(new XAttribute("size", _size));
			foreach (BorderParent parent in this)
			{
				XElement border = new XElement("border");
				border.Add(new XElement("enabled", parent.enabled));
				// The name is written as CDATA so that special characters survive the round trip.
				// Load reads it back through Value.
				border.Add(new XElement("name", new XCData(parent.name)));
				XElement horizontal = new XElement("horizontal");
				horizontal.Add(new XElement("path", parent.Horizontal.File.Name));
				horizontal.Add(new XElement("width", parent.Horizontal.width));
				horizontal.Add(new XElement("height", parent.Horizontal.height));
				horizontal.Add(new XElement("alpha",
					new XAttribute("x", parent.Horizontal.Alpha.X),
					new XAttribute("y", parent.Horizontal.Alpha.Y),
					new XAttribute("width", parent.Horizontal.Alpha.Width),
					new XAttribute("height", parent.Horizontal.Alpha.Height),
					new XAttribute("rotation", parent.Horizontal.Rotation)
					));
				border.Add(horizontal);

				XElement vertical = new XElement("vertical");
				vertical.Add(new XElement("path", parent.Vertical.File.Name));
				vertical.Add(new XElement("width", parent.Vertical.width));
				vertical.Add(new XElement("height", parent.Vertical.height));
				vertical.Add(new XElement("alpha",
					new XAttribute("x", parent.Vertical.Alpha.X),
					new XAttribute("y", parent.Vertical.Alpha.Y),
					new XAttribute("width", parent.Vertical.Alpha.Width),
					new XAttribute("height", parent.Vertical.Alpha.Height),
					new XAttribute("rotation", parent.Vertical.Rotation)
					));
				border.Add(vertical);

				borders.Add(border);
			}

			borders.Save(_BorderFile.FullName);
		}
	}
}
