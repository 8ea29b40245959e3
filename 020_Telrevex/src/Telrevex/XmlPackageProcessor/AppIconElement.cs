/*
 * Defines serializable descriptor elements that implement IElement: an application icon, a
 * build-version rule, a description, a text, a URL, a command line and an INF command. Each holds
 * plain values and reports a fixed tag through ElementName. Each renders itself by passing itself
 * to XmlEngine.GetXml, which writes it through XmlPackageWriter into a string. Equality is by
 * value: strings go through Object.Equals so a null matches a null, array fields go through
 * Util.Misc.CompareArrays, and Language ids are compared with ==.
 */
using System;

namespace Telrevex.XmlPackageProcessor
{
	/// <summary>
	/// Summary description for AppIconElement.
	/// </summary>
	[Serializable()]
	public class AppIconElement : IElement
	{
        private string strAppIcon;
        public string AppIcon
        {
            get { return strAppIcon; }
            set { strAppIcon = value; }
        }

		/// <summary>
		/// Two elements compare equal when their AppIcon values are equal; Object.Equals handles null.
		/// </summary>
		public override bool Equals(object obj)
		{
			// The as-cast makes Equals return false, without throwing, for a null argument or for
			// an object that is not an AppIconElement.
			AppIconElement o = obj as AppIconElement;
			return (o != null && System.Object.Equals(AppIcon, o.AppIcon));
		}
        
		#region IElement Members

		/// <summary>
		/// Returns the element as an XML fragment; a failure while writing surfaces as a
		/// PackageConversionException from XmlEngine.GetXml, so logging or formatting this object
		/// can throw.
		/// </summary>
		public override string ToString()
		{
			return XmlEngine.GetXml(this);
		}

		/// <summary>
		/// Hash based on the AppIcon value, consistent with Equals.
		/// </summary>
		public override int GetHashCode()
		{
			return (AppIcon != null) ? AppIcon.GetHashCode() : 0;
		}

		public string ElementName
		{
			get	{ return "AppIcon"; }
		}

		#endregion
	}

	/// <summary>
	/// Summary description for _WindowsBuildVersionElement
	/// </summary>
	[Serializable()]
	public class _WindowsBuildVersionElement : IRule, IElement
	{
		private string[] level;
		private string[] version;
		private string[] comment;

		public string[] Comment
		{
			get { return comment; }
			set { comment = value; }
		}

        public string[] Level
		{
			get { return level; }
			set { level = value; }
		}

		public string[] Version
		{
			get { return version; }
			set { version = value; }
		}

		public override bool Equals(object obj)
		{
			_WindowsBuildVersionElement o = obj as _WindowsBuildVersionElement;
            
			if (o == null)
				return false;

			// Comment takes no part in equality, so two elements with the same Level and Version
			// but different comments compare equal; both arrays go to CompareArrays with the same
			// false flag.
			return (Util.Misc.CompareArrays(Level,o.Level, false) && Util.Misc.CompareArrays(Version, o.Version, false));
		}

		#region IElement Members

		public override string ToString()
		{
			return XmlEngine.GetXml(this);
		}

		public override int GetHashCode()
		{
			return base.GetHashCode ();
		}

		public string ElementName
		{
			get	{ return "_WindowsBuildVersion"; }
		}
		
		/// <summary>
		/// Reports this element to the rule handling as a method-type rule; it is the only class
		/// here that also implements IRule.
		/// </summary>
		public RuleType RuleType
		{
			get {return RuleType.Method;}
		}		

		#endregion
	}

	/// <summary>
	/// Summary description for DescElement.
	/// </summary>
	[Serializable()]
	public class DescElement : IElement
	{
		private string desc;
		private Language id;
        
		public string Value
		{
			get { return desc; }
			set { desc = value; }
		}

		public Language Id
		{
			get { return id; }
			set { id = value; }
		}
        
		public override bool Equals(object obj)
		{
			DescElement o = obj as DescElement;

			if (o == null)
				return false;
            
			// Both parts must match: the same description text under two different Id values gives
			// two unequal elements, while two null values under the same Id are equal.
			return (System.Object.Equals(Value, o.Value) && Id == o.Id);
		}

		#region IElement Members

		public override string ToString()
		{
			return XmlEngine.GetXml(this);
		}

		public override int GetHashCode()
		{
			return base.GetHashCode ();
		}

		public string ElementName
		{
			get	{ return "Desc"; }
		}

		#endregion
	}

	/// <summary>
	/// Summary description for TextElement.
	/// </summary>
	[Serializable()]
	public class TextElement : IElement
	{
		private string text;
		private Language id;

		public string Desc
		{
			get { return text; }
			set { text = value; }
		}

		public Language Id
		{
			get { return id; }
			set { id = value; }
		}

		public override bool Equals(object obj)
		{
			TextElement o = obj as TextElement;

			if (o == null)
				return false;
            
			// Follows the same rule as DescElement; Desc reads the private text field, so the text
			// and the language must both match.
			return (System.Object.Equals(Desc, o.Desc) && Id == o.Id);
		}

		#region IElement Members

		public override string ToString()
		{
			return XmlEngine.GetXml(this);
		}

		public override int GetHashCode()
		{
			return base.GetHashCode ();
		}

		public string ElementName
		{
			get	{ return "TEXT"; }
		}

		#endregion
	}

	/// <summary>
	/// Summary description for UrlTextElement.
	/// </summary>
	[Serializable()]
	public class UrlTextElement : IElement
	{
		private string urlText;
		private Language id;

		
		public string Desc
		{
			get { return urlText; }
			set { urlText = value; }
		}

		public Language Id
		{
			get { return id; }
			set { id = value; }
		}

		public override bool Equals(object obj)
		{

			UrlTextElement o = obj as UrlTextElement;

			if (o == null)
				return false;

            return (System.Object.Equals(Desc, o.Desc) && Id == o.Id);
		}

		#region IElement Members

		public override string ToString()
		{
			return XmlEngine.GetXml(this);
		}

		public override int GetHashCode()
		{
			return base.GetHashCode ();
		}

		public string ElementName
		{
			get	{ return "URL"; }
		}

		#endregion
	}

	/// <summary>
	/// Summary description for CmdlineElement.
	/// </summary>
	[Serializable()]
	public class CmdlineElement : IElement
	{
		private string command;
		private Language id;
		private bool userContext;

		public string Commad
		{
			get { return command; }
			set { command = value; }
		}

		public Language Id
		{
			get { return id; }
			set { id = value; }
		}

		public bool UserContext
		{
			get { return userContext; }
			set { userContext = value; }
		}

		public override bool Equals(object obj)
		{

			CmdlineElement o = obj as CmdlineElement;

			if (o == null)
				return false;

			// Object.Equals lets a null Commad compare without throwing; the other side's UserContext
			// is read through its field, which holds the same value as the property.
			return (System.Object.Equals(Commad, o.Commad) && Id == o.Id && UserContext == o.userContext);
		}

		#region IElement Members

		public override string ToString()
		{
			return XmlEngine.GetXml(this);
		}

		public override int GetHashCode()
		{
			return base.GetHashCode ();
		}

		public string ElementName
		{
			get	{ return "Cmdline"; }
		}

		#endregion
	}

	/// <summary>
	/// Summary description for INFCmdElement.
	/// </summary>
	[Serializable()]
	public class INFCmdElement : IElement
	{
		private string infFile;
		private string mfg;
		private string[] deviceDesc;
		private Language id;

		public string INFfile
		{
			get { return infFile; }
			set { infFile = value; }
		}

		public string MFG
		{
			get { return mfg; }
			set { mfg = value; }
		}

		public string[] DeviceDesc
		{
			get { return deviceDesc; }
			set { deviceDesc = value; }
		}

		public Language Id
		{
			get { return id; }
			set { id = value; }
		}

		public override bool Equals(object obj)
		{

			INFCmdElement o = obj as INFCmdElement;

			if (o == null)
				return false;

			// Id is checked first, so elements in different languages are rejected before any
			// string or array comparison runs; DeviceDesc goes through CompareArrays with the same
			// false flag as the build-version element.
			return (Id == o.Id &&
				System.Object.Equals(INFfile,o.INFfile) &&
				System.Object.Equals(MFG,o.MFG) &&
				Util.Misc.CompareArrays(DeviceDesc,o.DeviceDesc, false)
				);
		}

		#region IElement Members

		public override string ToString()
		{
			return XmlEngine.GetXml(this);
		}

		public override int GetHashCode()
		{
			return base.GetHashCode ();
		}

		public string ElementName
		{
			get	{ return "INFCmd"; }
		}

		#endregion
	}
}
