/*
 * Holds a project's name, type, digital objects and thesauri, and reports every add or remove to
 * the Solution that owns it. Each change updates the list first and then calls the matching
 * Solution method.
 */
using System;
using System.Collections.Generic;
using System.Drawing;

namespace AVIndexer
{
	public class Project
	{
        public static string LocalFileSystem = "LFS";
        public static string FedoraCommonsDigitalLibrary = "FCDL";
        /// <summary>
        /// Loaded once when the class is first used and shared by all projects.
        /// </summary>
        private static Image _icon = Properties.Resources.Folder;                  
        private Solution _solution;
		private string _name = "";
        private string _type = "";
        private List<DigitalObject> _digitalObjectList = new List<DigitalObject>();
        private List<DigitalResource> _thesaurusList = new List<DigitalResource>();

		/// <summary>
		/// The solution is called on every add and remove, so it must not be null.
		/// </summary>
		public Project(Solution solution)
		{
            _solution = solution;
		}

        /// <summary>
        /// Returns the same field as Name.
        /// </summary>
        public string Text
        {
            get { return _name; }
        }

        public Image Icon
        {
            get { return Project._icon; }
        }

        public string Name { get { return _name; } set { _name = value; } }

        public string Type { get { return _type; } set { _type = value; } }

        public List<DigitalObject> DigitalObjectList { get { return _digitalObjectList; } }

        public List<DigitalResource> ThesaurusList { get { return _thesaurusList ; } }

        #region Methods
        public void AddDigitalObject(DigitalObject digitalObject)
        {
            _digitalObjectList.Add(digitalObject);
            _solution.DigitalObjectAdded(digitalObject);
        }

        public void RemoveDigitalObject(DigitalObject digitalObject)
        {
            // The Solution is notified even when the object was not in the list and List.Remove
            // returns false.
            _digitalObjectList.Remove(digitalObject);
            _solution.DigitalObjectRemoved(digitalObject);
        }

        public void AddThesaurus(DigitalResource digitalResource)
        {
            _thesaurusList.Add(digitalResource);
            _solution.ThesaurusAdded(digitalResource);
        }

        public void RemoveThesaurus(DigitalResource digitalResource)
        {
            // As with digital objects, the Solution is notified whether or not the thesaurus was
            // found.
            _thesaurusList.Remove(digitalResource);
            _solution.ThesaurusRemoved(digitalResource);
        }
        #endregion

	}
}
