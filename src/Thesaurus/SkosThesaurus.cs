/*
 * Reads a SKOS thesaurus from an RDF/XML file into a flat keyword list. Load checks that the root
 * is rdf:RDF, then turns each prefLabel of each skos:Concept into a keyword whose Id is the
 * concept's rdf:about.
 */
using System.Collections.Generic;
using System.IO;
using System.Xml;

namespace AVIndexer.Thesaurus
{
    /// <summary>
    /// A SKOS thesaurus read from RDF/XML: each skos:Concept with its skos:prefLabel.
    /// </summary>
    public class SkosThesaurus : IThesaurus
    {
        private const string RdfNamespace = "http://www.w3.org/1999/02/22-rdf-syntax-ns#";
        private const string SkosNamespace = "http://www.w3.org/2004/02/skos/core#";

        private List<AVKeyword> _keywordList = new List<AVKeyword>();

        public List<AVKeyword> GetKeywordList()
        {
            // Returns the list itself, so a caller's changes appear in later calls.
            return _keywordList;
        }

        public static SkosThesaurus Load(string fileName)
        {
            XmlDocument document = new XmlDocument();
            // With no resolver, loading fetches no external DTDs or entities.
            document.XmlResolver = null;
            document.Load(fileName);
            if (document.DocumentElement.LocalName != "RDF" || document.DocumentElement.NamespaceURI != RdfNamespace)
                throw new IOException("Il file selezionato non è un thesaurus SKOS in RDF/XML");
            XmlNamespaceManager nm = new XmlNamespaceManager(document.NameTable);
            nm.AddNamespace("rdf", RdfNamespace);
            nm.AddNamespace("skos", SkosNamespace);
            SkosThesaurus thesaurus = new SkosThesaurus();
            // "//" finds concepts nested at any depth.
            foreach (XmlElement concept in document.SelectNodes("//skos:Concept", nm))
            {
                string id = concept.GetAttribute("about", RdfNamespace);
                foreach (XmlElement label in concept.SelectNodes("skos:prefLabel", nm))
                {
                    // Read by qualified name; a missing attribute gives an empty string, as a
                    // missing rdf:about does above. A concept without prefLabel adds nothing.
                    string lang = label.GetAttribute("xml:lang");
                    thesaurus._keywordList.Add(new AVKeyword(id, label.InnerText, lang));
                }
            }
            return thesaurus;
        }
    }
}
