/*
 * Keeps settings in an XML file whose root element is settings. The root XSettings loads the file,
 * and each section is another XSettings that wraps a child element and links to its parent; Save
 * on any section writes the whole document. Options are child elements read by typed GetValue
 * overloads that return the default when an element is absent or does not parse. Feed elements can
 * be read as a CustomFeed tree or as a flat list.
 */
using System;
using System.IO;
using System.Windows.Forms;
using System.Xml.Linq;

using System.Drawing;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

using System.Globalization;

namespace ticker
{
	/// <summary>
	/// One feed entry. Name and Url come from child elements and may be null, and ChildFeeds holds
	/// the nested feed elements.
	/// </summary>
	internal class CustomFeed
	{
		public string Name;
		public string Url;
		public IEnumerable<CustomFeed> ChildFeeds;
		public bool IsSubMenu;
	}




	internal class XSettings
	{
		string				path;
		XDocument			xdoc;
		public XElement		docEl;
		public bool			IsSection;
		XSettings			parent;
		public XSettings (string path)
		{
			this.path=path;
			if (File.Exists(path))
				try {
					xdoc=XDocument.Load(path);
					docEl=xdoc.Element("settings");
				}
				catch {}
			// A file that fails to load, or whose root is not settings, leaves docEl null, so an
			// empty settings document is used instead.
			if (docEl==null)
				xdoc=new XDocument(docEl=new XElement("settings"));
		}
		public XSettings (XElement docEl, XSettings parent)
		{
			this.docEl=docEl;
			IsSection=true;
			this.parent=parent;
		}

		public string SectionName {get{ return docEl.Name.LocalName;}}

		/// <summary>
		/// A missing section yields an XSettings with a null docEl. HasOption's null check then
		/// makes every GetValue return its default, which the PageDn timeout lookup relies on.
		/// </summary>
		public XSettings GetSection (string sectionName)
		{
			return new XSettings(docEl.Element(sectionName), this);
		}
		public XSettings CreateSection (string sectionName)
		{
			var sectionEl=new XElement(sectionName);
			docEl.Add(sectionEl);
			return new XSettings(sectionEl, this);
		}
		public XSettings GetOrCreateSection (string sectionName)
		{
			return HasSection(sectionName)?GetSection(sectionName): CreateSection(sectionName);
		}
		public IEnumerable<XSettings>	Sections (string sectionName)
		{
			return from el in docEl.Elements(sectionName) select new XSettings(el, this);
		}

		public XSettings	Root {get	{ return IsSection?parent.Root:this;}}



		public bool HasAttribute (string attrName)
		{
			return docEl.Attribute(attrName)!=null;
		}

		/// <summary>
		/// A missing attribute leaves attr null; the exception from reading Value is caught and
		/// null is returned.
		/// </summary>
		public string GetAttribute (string attrName)
		{
			var attr=docEl.Attribute(attrName);
			try {
				return attr.Value;
			} catch {return null;}
		}

		public void PutAttribute (string attrName, string value)
		{
			if(HasAttribute(attrName)==false) 
				docEl.Add(new XAttribute(attrName, value));
			else docEl.Attribute(attrName).Value=value;
		}

		public class AttributesCol
		{
			XSettings section;
			internal AttributesCol(XSettings section) {
				this.section=section;
			}
			public string this[string attrName] 
			{
				get {return section.HasAttribute(attrName)?section.GetAttribute(attrName):null;}
				set {	section.PutAttribute(attrName, value);}
			}
		}
		public AttributesCol	Attributes {
			get {return _attributes==null?_attributes=new AttributesCol(this):_attributes;}
		}

		public bool HasOption (string optionName)
		{
			return docEl?.Element(optionName) != null;
		}

		public bool HasSection (string sectionName)
		{
			return docEl.Element(sectionName) != null;
		}

		public string GetValue (string optionName, string defaultValue)
		{
			if (HasOption(optionName)==false) return defaultValue;
			return docEl.Element(optionName).Value;
		}
		public int GetValue(string optionName, int defaultValue)
		{
			if (HasOption(optionName)==false) return defaultValue;
			int v;
			// NumberStyles.Number with the invariant culture accepts group separators, so "9,000"
			// yields 9000. A fractional value such as "9000.5" fails and gives the default.
			if (int.TryParse(docEl.Element(optionName).Value, NumberStyles.Number, CultureInfo.InvariantCulture, out v)) return v;
			return defaultValue;
		}
		public float GetValue(string optionName, float defaultValue)
		{
			if (HasOption(optionName)==false) return defaultValue;
			float v;
			if (float.TryParse(docEl.Element(optionName).Value, NumberStyles.Number, CultureInfo.InvariantCulture, out v)) return v;
			return defaultValue;
		}
		public double GetDoubleValue(string optionName, double defaultValue)
		{
			if (HasOption(optionName)==false) return defaultValue;
			double v;
			if (double.TryParse(docEl.Element(optionName).Value, NumberStyles.Number, CultureInfo.InvariantCulture, out v)) return v;
			return defaultValue;
		}
		public bool GetValue(string optionName, bool defaultValue)
		{
			if (HasOption(optionName)==false) return defaultValue;
			bool v;
			// bool.TryParse ignores case, so "True" and "false" both parse; any other text gives
			// the default.
			if (bool.TryParse(docEl.Element(optionName).Value, out v)) return v;
			return defaultValue;
		}
		static string ColorToXhtmlHex (Color c)
		{
			// Known colors are written by name and others as #RRGGBB with alpha dropped, so
			// (18,52,86) gives "#123456".
			if (c.IsKnownColor) return c.Name;
			return "#"+c.R.ToString("X2")+c.G.ToString("X2")+c.B.ToString("X2");
		}
		static Color XhtmlHexToColor (string xhtmlColorValue)
		{
			// Reads two hex digits after the #, so "#123456" gives 0x12=18, 0x34=52 and 0x56=86. A
			// short or non-hex string throws, and GetValue catches it.
			Func<string, int, int> hexPair=(txt, index)=>{
				return int.Parse(txt.Substring(1+index*2, 2), System.Globalization.NumberStyles.HexNumber);
			};
			var r=hexPair(xhtmlColorValue, 0);var g=hexPair(xhtmlColorValue, 1);var b=hexPair(xhtmlColorValue, 2);
			return Color.FromArgb(r, g, b);
		}


		public Color	GetValue (string optionName, Color defaultValue)
		{
			if (HasOption(optionName)==false) return defaultValue;
			var attrValue=docEl.Element(optionName).Value;
			if (attrValue.StartsWith("#")) {
				try {return XhtmlHexToColor(attrValue);}
				catch {}
			}
			// An unknown name gives a color that is not a known one, and the default is kept.
			else try {var c=Color.FromName(attrValue); if (c.IsKnownColor) return c;} catch {}
			return defaultValue;
		}


		public void PutValue (string optionName, object v)
		{
			// Fractional numbers go through decimal and the invariant culture, so the stored text
			// always uses a dot; 1.5f is written as "1.5".
			if (v is Color) this[optionName]= ColorToXhtmlHex((Color)v);
			else if (v is float || v is double || v is decimal) {
				var asDec=Convert.ToDecimal(v);
				this[optionName]=Convert.ToString(asDec, CultureInfo.InvariantCulture);
			}
			else this[optionName]=v==null?"":v.ToString();
		}

		public string this[string optionName] {
				get {return HasOption(optionName)? docEl.Element(optionName).Value:null;}
				set {
					// Setting a missing option appends a new child element, while reading a
					// missing option returns null.
					if (HasOption(optionName)) docEl.Element(optionName).Value=value;
					else docEl.Add (new XElement(optionName) {Value=value});
				}
		}

		static bool attr (XElement xel, string attrName, bool defVal) {
			var xatt=xel.Attribute(attrName);
			if (xatt==null) return defVal;
			// Only a case-insensitive "true" counts as true; any other value that is present is
			// false.
			return xatt.Value.ToLower()=="true";
		}
		static string elVal (XElement xel, string childElName, string defVal) 
		{
			var cel= xel.Element(childElName);
			if (cel==null) return defVal;
			return cel.Value;
		}
		public IEnumerable<CustomFeed> QueryCustomFeeds ()
		{
			return QueryCustomFeeds(docEl);
		}
		public IEnumerable<CustomFeed> QueryCustomFeeds (XElement atEl) 
		{
			// The query is lazy and recursive: ChildFeeds is evaluated again each time it is
			// enumerated and reads the current XML.
			return from feed in atEl.Elements("feed") select
			new CustomFeed {Url=elVal(feed, "url", null), Name=elVal(feed, "name", null), IsSubMenu=attr(feed, "isSubmenu", false), ChildFeeds=QueryCustomFeeds(feed)}
			;
		}

		public IEnumerable<CustomFeed> QueryCustomFeedsFlat () 
		{
			// Descendants reaches feeds at every depth and skips those without a url, giving a
			// flat list in which IsSubMenu and ChildFeeds are left unset.
			return from feed in docEl.Descendants("feed") where elVal(feed, "url", null)!=null	select
			new CustomFeed {Url=elVal(feed, "url", null), Name=elVal(feed, "name", null) }
			;
		}

		AttributesCol _attributes;
		public void Save ()
		{
			// A section hands the call to its parent until the root writes the file at path.
			if(IsSection) { parent.Save(); return;}
			xdoc.Save(path);
		}
	}
}
