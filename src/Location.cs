/*
 * Holds where and when a recording was made: a postal address nested in a location, and the
 * location with a date nested in creation coordinates. Each class names its own type converter,
 * and its ToString joins only the non-empty parts into one line. Constructors fill every string
 * with a non-null value, which the Length checks in ToString require; a null assigned later makes
 * ToString throw.
 */
using System;
using System.ComponentModel;
using System.Drawing.Design;
using System.Windows.Forms.Design;

namespace AVIndexer
{
	[TypeConverterAttribute(typeof(AVIndexer.Creation.PostalAddressConverter))]
	public class PostalAddress
	{
    private string _addressLine1;
    private string _addressLine2;
    private string _addressLine3;
    private string _postingIdentifier;

		#region Properties
    [DisplayName("Indirizzo (riga 1)")]
    public string AddressLine1
    {
      get { return _addressLine1; }
      set { _addressLine1 = value; }
    }

    [DisplayName("Indirizzo (riga 2)")]
    public string AddressLine2
    {
      get { return _addressLine2; }
      set { _addressLine2 = value; }
    }

    [DisplayName("Indirizzo (riga 3)")]
    public string AddressLine3
    {
      get { return _addressLine3; }
      set { _addressLine3 = value; }
    }

    [DisplayName("Codice (CAP, ZIP etc.)")]
    public string PostingIdentifier
    {
      get { return _postingIdentifier; }
      set { _postingIdentifier = value; }
    }
		#endregion

    public override string ToString()
    {
      string strOut = PostingIdentifier;
      if (AddressLine1.Length > 0)
      {
        if (strOut.Length > 0)
        {
          strOut += " ";
        }
        strOut += AddressLine1;
      }
      if (AddressLine2.Length > 0)
      {
        if (strOut.Length > 0)
        {
          strOut += " ";
        }
        strOut += AddressLine2;
      }
      if (AddressLine3.Length > 0)
      {
        if (strOut.Length > 0)
        {
          strOut += " ";
        }
        strOut += AddressLine3;
      }
      return strOut;
    }

    public PostalAddress()
    {
      AddressLine1 = "";
      AddressLine2 = "";
      AddressLine3 = "";
      PostingIdentifier = "";
    }

	}

	[TypeConverterAttribute(typeof(AVIndexer.Creation.LocationConverter))]
	public class Location
	{
		#region Attributes
		private string _region;
		private string _name;
		private PostalAddress _postalAddress;
		#endregion

		#region Properties
		[DisplayName("Nazione")]
		public string Region
		{
			get { return _region; }
			set { _region = value; }
		}

		[DisplayName("Nome")]
		public string Name
		{
			get { return _name; }
			set { _name = value; }
		}

		[DisplayName("Indirizzo postale")]
		public PostalAddress PostalAddress
		{
			get { return _postalAddress; }
			set { _postalAddress = value; }
		}
		#endregion

		#region Construction
		public Location()
		{
			// New locations default to region "IT", so ToString shows it even before a name is
			// set.
			this.Region = "IT";
			this.Name = "";
			this.PostalAddress = new PostalAddress();
		}
		#endregion
		/// <summary>
		/// With Name "N" and Region "IT" the result is "N (IT)"; an empty name gives "(IT)" with no
		/// leading space, and an empty region gives the name alone.
		/// </summary>
		public override string ToString()
		{
			string strOut = this.Name;
			if (this.Region.Length > 0)
			{
				if (strOut.Length > 0) strOut += " ";
				strOut = strOut + "(" + this.Region + ")";
			}
			return strOut;
		}
	}

	[TypeConverterAttribute(typeof(AVIndexer.Creation.CreationCoordinatesConverter))]
	public partial class CreationCoordinates
	{
		#region Attributes
		private Location _location;
		private string _date;
		#endregion

		#region Properties
		[DisplayName("Luogo")]
		public Location Location
		{
			get { return _location; }
			set { _location = value; }
		}

		[DisplayName("Data")]
		public string Date
		{
			get { return _date; }
			set { _date = value; }
		}
		#endregion

		public override string ToString()
		{
			// The location's text comes first and the date follows after ", "; e.g. "N (IT)" and
			// date "D" give "N (IT), D".
			string strOut = this.Location.ToString();
			if (this.Date.Length > 0)
			{
				if (strOut.Length > 0) strOut += ", ";
				strOut += Date;
			}
			return strOut;
		}

		public CreationCoordinates()
		{
			this._location = new Location();
			// The default date is today, written as year, month and day joined by hyphens.
			this._date = string.Format("{0:yyyy-MM-dd}", System.DateTime.Today);
		}
	}
}
