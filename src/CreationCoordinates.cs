/*
 * Adds contact details to CreationCoordinates as settable properties grouped under "Contatti" in a
 * property grid: a postal address summarised by PostalAddressConverter, plus phone and e-mail
 * strings. All three fields start null.
 */
using System.ComponentModel;

namespace AVIndexer
{
    public partial class CreationCoordinates
    {
        private PostalAddress _postalAddress;
        private string _phone;
        [DisplayName("Indirizzo postale"), TypeConverter(typeof(Creation.PostalAddressConverter)), Category("Contatti")]
        public PostalAddress PostalAddress
        {
            get { return _postalAddress; }
            set { _postalAddress = value; }
        }
        [DisplayName("Telefono"), Category("Contatti")]
        public string Phone
        {
            get { return _phone; }
            set { _phone = value; }
        }
        private string _email;
        [DisplayName("E-mail"), Category("Contatti")]
        public string Email
        {
            get { return _email; }
            set { _email = value; }
        }
    }
}
