/*
 * Turns enum values into their Description text and back, and models an agent as either a person
 * or an organization. Creator holds a role and one agent, and keeps plain string copies of the
 * name parts. Changing AgentType rebuilds the agent object from those string copies. The AsPerson
 * and AsOrganization getters expose the agent only while the type matches.
 */
using System;
using System.ComponentModel;

namespace AVIndexer
{
    internal class MyEnumConverter : EnumConverter
    {

        /// <summary>
        /// The enum type whose fields are searched for Description attributes when converting.
        /// </summary>
        private Type _enumType;
        public MyEnumConverter(Type type) : base(type)
        {
            _enumType = type;
        }

        /// <summary>
        /// Only string targets are accepted, so ConvertTo is only ever asked for display text.
        /// </summary>
        public override bool CanConvertTo(ITypeDescriptorContext context, Type destType)
        {
            return (destType == typeof(string));
        }

        public override object ConvertTo(ITypeDescriptorContext context, System.Globalization.CultureInfo culture, object value, Type destType)
        {
            // Finds the field named after the value and returns its Description, so
            // EnumAgentType.Organization becomes "Organizzazione". A field without a Description
            // falls back to ToString.
            System.Reflection.FieldInfo fi = _enumType.GetField(Enum.GetName(_enumType, value));
            DescriptionAttribute dna = (DescriptionAttribute)Attribute.GetCustomAttribute(fi, typeof(DescriptionAttribute));

            if (dna != null)
                return dna.Description;
            else
                return value.ToString();
        }

        public override bool CanConvertFrom(ITypeDescriptorContext context, Type srcType)
        {
            return (srcType == typeof(string));
        }

        public override object ConvertFrom(ITypeDescriptorContext context, System.Globalization.CultureInfo culture, object value)
        {
            // A matching Description wins. Otherwise the text is parsed as a member name, so both
            // "Persona" and "Person" give EnumAgentType.Person. Fields without a Description are
            // never matched in the loop.
            foreach (System.Reflection.FieldInfo fi in _enumType.GetFields())
            {
                DescriptionAttribute dna = (DescriptionAttribute)Attribute.GetCustomAttribute(fi, typeof(DescriptionAttribute));

                if ((dna != null) && ((string)value == dna.Description))
                    return Enum.Parse(_enumType, fi.Name);
            }

            return Enum.Parse(_enumType, (string)value);
        }

    }

    public abstract class Agent
    {
        protected Agent()
        {
        }
    }

    [TypeConverter(typeof(PersonConverter))]
    public class Person : Agent
    {
        private string _familyName;
        private string _givenName;

        public Person(string familyName, string givenName)
        {
            _familyName = familyName;
            _givenName = givenName;
        }

        [DisplayName("Cognome")]
        public string FamilyName
        {
            get { return _familyName; }
            set { _familyName = value; }
        }

        [DisplayName("Nome")]
        public string GivenName
        {
            get { return _givenName; }
            set { _givenName = value; }
        }

        /// <summary>
        /// An empty family name drops the separator. For example, ("A", "B") gives "A, B", but ("",
        /// "B") gives just "B".
        /// </summary>
        public override string ToString()
        {
            string res = this._familyName;
            if (res.Length > 0)
                res += ", ";
            res += this._givenName;
            return res;
        }
    }

    [TypeConverter(typeof(Creation.CreatorConverter))]
    public class Creator
    {
        /// <summary>
        /// The Description texts are what MyEnumConverter shows and accepts for this enum.
        /// </summary>
        public enum EnumAgentType
        {
            [Description("Persona")]
            Person,       
            [Description("Organizzazione")]
            Organization, 
        }

        private EnumAgentType _type;
        private Role _role;
        /// <summary>
        /// Holds a Person or an Organization, matching _type.
        /// </summary>
        private Agent _agent;

        // for string types
        private string _name; // organization
        private string _familyName; //person
        private string _givenName; // person

        public Creator()
        {
            _role = Role.Creator;
            _type = EnumAgentType.Person;
            _agent = new Person("", "");
            // for string types
            _name = "";
            _familyName = "";
            _givenName = "";
        }

        /// <summary>
        /// Copies the name parts into the string fields and builds a new agent from them, so the
        /// caller's object is not kept. Only the exact types Person and Organization are
        /// recognised, not subclasses. For any other type, _agent is left unset.
        /// </summary>
        public Creator(Role role, Agent agent)
        {
            _role = role;
            _name = "";
            _familyName = "";
            _givenName = "";

            if (agent.GetType() == typeof(Person))
            {
                _type = EnumAgentType.Person;
                _givenName = ((Person)agent).GivenName;
                _familyName = ((Person)agent).FamilyName;
                _agent = new Person(_familyName, _givenName);
            }
            else if (agent.GetType() == typeof(Organization))
            {
                _type = EnumAgentType.Organization;
                _name = ((Organization)agent).Name;
                _agent = new Organization(_name);
            }
        } 

        [TypeConverter(typeof(MyEnumConverter))]
        [DisplayName("Tipo di agente")]
        public EnumAgentType AgentType 
        { 
            get { return _type; }
            // Rebuilds the agent from the cached strings. Switching to Organization and back
            // restores the names last cached, which come only from the constructor or the As*
            // setters.
            set
            {
                _type = value;
                if(_type == EnumAgentType.Person)
                {
                    _agent = new Person(_familyName, _givenName);

                }
                else if(_type == EnumAgentType.Organization)
                {
                    _agent = new Organization(_name);
                }
            }
        }

        [DisplayName("Persona")]
        public Person AsPerson 
        { 
            // Returns null while the creator is an organization, so only the matching view holds a
            // value.
            get 
            {
                if (_type == EnumAgentType.Person)
                    return (Person)_agent;
                else
                    return null;
            }
            // Assigning a person also switches the type and refreshes the cached name parts used
            // by AgentType and Agent.
            set
            {
                _type = EnumAgentType.Person;
                _agent = value;
                _familyName = value.FamilyName;
                _givenName = value.GivenName;
            }
        }

        [DisplayName("Organizzazione")]
        public Organization AsOrganization 
        { 
            get 
            {
                if (_type == EnumAgentType.Organization)
                    return (Organization)_agent;
                else
                    return null;
            }
            // Likewise switches to Organization and caches the name for later rebuilds.
            set
            {
                _type = EnumAgentType.Organization;
                _agent = value;
                _name = value.Name;
            }
        }

        [DisplayName("Ruolo")]
        [TypeConverter(typeof(MyEnumConverter))]
        public Role Role 
        { 
            get { return _role; }
            set { _role = value; }
        }

        [DisplayName("Agente")]
        public string Agent 
        { 
            // Built from the cached strings rather than from _agent. Unlike Person.ToString, the
            // person form always includes ", " even when the family name is empty.
            get 
            {
                if (_type == EnumAgentType.Person)
                {
                    return _familyName + ", " + _givenName;
                }
                else if (_type == EnumAgentType.Organization)
                {
                    return _name;
                }
                else return null;
            }
        }        
    }
}
