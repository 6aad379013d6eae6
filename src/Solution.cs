/*
 * Holds a named set of projects, shows them to a tree view as solution, projects, Thesaurus and
 * Oggetti digitali folders, then items, and saves and loads them as XML. GetChildren and IsLeaf
 * answer the tree by the exact runtime type of the last node in the path. AddProject and the
 * Added/Removed notification methods raise StructureChanged at the solution root and set the
 * modified flag, which a successful Save or Read clears. Load parses a file into new projects and
 * resolves relative Urls against the file's own path. Save writes the same element layout that
 * Read selects.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Aga.Controls.Tree;
using System.Collections;
using System.IO;
using System.Xml;

namespace AVIndexer
{
    public class Solution : ITreeModel
    {
        #region Private fields
        /// <summary>
        /// Empty until set through Name or read from a file; it is shown inside Text and written as
        /// the Name attribute.
        /// </summary>
        String _name="";
        /// <summary>
        /// Static, so every Solution shares one icon image.
        /// </summary>
        static System.Drawing.Image _icon = Properties.Resources.Solution;
        List<Project> _projectList = new List<Project>();
        /// <summary>
        /// Null until Load or Save(String) sets it; Save() writes nothing while it is null, and
        /// AbsoluteUrl uses it as the base for relative Urls.
        /// </summary>
        String _fileName;
        /// <summary>
        /// Set by AddProject and each notification method, and cleared only after a successful Save
        /// or Read.
        /// </summary>
        bool _modified;
        #endregion
        #region Construction
        public Solution()
        {

        }
        #endregion
        #region Public properties
        public string FileName
        {
            get { return _fileName; }
        }
        public bool Modified
        {
            get { return _modified; }
        }
        #endregion
        #region Interface ITreeModel
        /// <summary>
        /// An empty path yields the solution itself as the single root. The checks compare exact
        /// types with GetType, so a subclass of any of these node types matches no branch and gets
        /// null.
        /// </summary>
        public IEnumerable GetChildren(TreePath treePath) 
        {
            if (treePath.IsEmpty())
            {
                List<Solution> list=new List<Solution>();
                list.Add(this);
                return list;
            }
            if (treePath.LastNode.GetType() == typeof(Solution))
            {
                // Copies the projects into a new list, so the tree gets its own snapshot of the
                // current order.
                List<Project> list = new List<Project>();
                foreach (Project project in _projectList)
                {
                    list.Add(project);
                }
                return list; 
            }
            if (treePath.LastNode.GetType() == typeof(Project))
            {
                Project project = (Project)treePath.LastNode;
                List<Object> list = new List<object>();
                // New folder objects are built on every call, so the folders the tree sees are
                // different instances each time; the thesaurus folder comes first and the digital
                // objects folder second.
                SolutionTreeFolder thesaurusList = new SolutionTreeFolder("Thesaurus");
                foreach (DigitalResource digitalResource in project.ThesaurusList)
                {
                    thesaurusList.Add(digitalResource);
                }
                list.Add(thesaurusList);
                SolutionTreeFolder digitalObjectList = new SolutionTreeFolder("Oggetti digitali");
                foreach (DigitalObject digitalObject in project.DigitalObjectList)
                {
                    digitalObjectList.Add(digitalObject);
                }
                list.Add(digitalObjectList);
                return list;
            }
            if (treePath.LastNode.GetType() == typeof(DigitalObject))
            {
                return null;
            }
            // The children of a folder are its own list, which holds DigitalResource or
            // DigitalObject items for folders built above.
            if (treePath.LastNode.GetType() == typeof(SolutionTreeFolder))
            {
                SolutionTreeFolder folder = (SolutionTreeFolder)treePath.LastNode;
                return folder.ChildItemList;
            }
            return null;
        }
        /// <summary>
        /// Digital objects and thesauri are leaves; the solution, projects and folders expand.
        /// </summary>
        public bool IsLeaf(TreePath treePath)
        {
            if (treePath.IsEmpty())
                return false;
            if (treePath.LastNode.GetType() == typeof(Solution))
                return false;
            if (treePath.LastNode.GetType() == typeof(Project))
                return false;
            if (treePath.LastNode.GetType() == typeof(DigitalObject))
            {
                return true;
            }
            // A SolutionTreeFolder reaches this line and is reported as not a leaf, even when it
            // is empty.
            return treePath.LastNode.GetType() == typeof(DigitalResource);
        }

        #endregion
        public event EventHandler<TreeModelEventArgs> NodesChanged;

        public event EventHandler<TreeModelEventArgs> NodesInserted;

        public event EventHandler<TreeModelEventArgs> NodesRemoved;

        public event EventHandler<TreePathEventArgs> StructureChanged;
        #region Public properties
        public string Text
        {
            // The plural ending is 'i' for 0 or for 2 or more projects and 'o' for exactly 1. With
            // name Demo and one project the text is Soluzione 'Demo' (1 progetto).
            get { return String.Format("Soluzione '{0}' ({1} progett{2})", _name, _projectList.Count, (_projectList.Count == 0 || _projectList.Count > 1) ? 'i' : 'o'); }
        }
        public System.Drawing.Image Icon
        {
            get { return _icon; }
        }
        public string Name
        {
            get { return _name; }
            set { _name = value; }
        }
        public List<Project> ProjectList
        {
            get { return _projectList; }
        }
        #endregion
        /// <summary>
        /// Appends the project, refreshes the whole tree from the root path and marks the solution
        /// as modified.
        /// </summary>
        public void AddProject(Project project)
        {
            _projectList.Add(project);
            TreePath treePath=new TreePath(this);
            StructureChanged(this, new TreePathEventArgs(treePath));
            _modified=true;
        }
        public void ProjectAdded(Project project)
        {
            // The null check skips the refresh when no tree view has subscribed, and the modified
            // flag is set either way. Each notification method refreshes from the solution root
            // rather than from the changed node.
            if (StructureChanged != null)
            {
                TreePath treePath = new TreePath(this);
                StructureChanged(this, new TreePathEventArgs(treePath));
            }
            _modified = true;
        }
        public void DigitalObjectAdded(DigitalObject digitalObject)
        {
            if (StructureChanged != null)
            {
                TreePath treePath = new TreePath(this);
                StructureChanged(this, new TreePathEventArgs(treePath));
            }
            _modified = true;
        }
        public void ProjectRemoved(Project project)
        {
            if (StructureChanged != null)
            {
                TreePath treePath = new TreePath(this);
                StructureChanged(this, new TreePathEventArgs(treePath));
            }
            _modified = true;
        }
        public void DigitalObjectRemoved(DigitalObject digitalObject)
        {
            if (StructureChanged != null)
            {
                TreePath treePath = new TreePath(this);
                StructureChanged(this, new TreePathEventArgs(treePath));
            }
            _modified = true;
        }
        public void ThesaurusAdded(DigitalResource digitalResource)
        {
            if (StructureChanged != null)
            {
                TreePath treePath = new TreePath(this);
                StructureChanged(this, new TreePathEventArgs(treePath));
            }
            _modified = true;
        }
        public void ThesaurusRemoved(DigitalResource digitalResource)
        {
            if (StructureChanged != null)
            {
                TreePath treePath = new TreePath(this);
                StructureChanged(this, new TreePathEventArgs(treePath));
            }
            _modified = true;
        }
        /// <summary>
        /// FileName is set before reading, because Read resolves relative URLs against it; a file
        /// that Read refuses gives the previous FileName back.
        /// </summary>
        public void Load(String fileName)
        {
            // OpenRead throws before any field changes if the file cannot be opened.
            FileInfo fileInfo = new FileInfo(fileName);
            Stream stream = fileInfo.OpenRead();
            XmlTextReader reader = new XmlTextReader(stream);
            // With no resolver, DTDs or external entities referenced by the file are not fetched.
            reader.XmlResolver = null;
            String previousFileName = _fileName;
            _fileName = fileName;
            try
            {
                Read(reader);
            }
            catch
            {
                _fileName = previousFileName;
                throw;
            }
            finally
            {
                reader.Close();
            }
        }
        /// <summary>
        /// Stores the new path before writing, so later Save() calls and relative Url resolution
        /// use it even if this write throws.
        /// </summary>
        public void Save(String fileName)
        {
            _fileName = fileName;
            Save();
        }
        public void Save()
        {
            if (FileName != null)
            {
                FileInfo fileInfo = new FileInfo(_fileName);
                // Create overwrites an existing file from the start.
                Stream stream = fileInfo.Create();
                XmlTextWriter writer = new XmlTextWriter(stream, Encoding.UTF8);
                writer.Formatting = Formatting.Indented;
                writer.Indentation = 2;
                writer.IndentChar = ' ';
                try
                {
                    Write(writer);
                }
                finally
                {
                    // Closing the writer also closes the underlying file stream.
                    writer.Close();
                }
                // Reached only when Write did not throw, because an exception from Write
                // propagates past this line once the finally block has run.
                _modified = false;
            }
        }
        void Write(XmlTextWriter writer)
        {
            // Passing true writes standalone="yes" in the XML declaration.
            writer.WriteStartDocument(true);
            // The layout is Solution(Name, Version), ProjectList, Project(Type, Name), a
            // DigitalObjectList of DigitalObject(Url, Id, Label), then a ThesaurusList of
            // Thesaurus(Url). Read selects these same paths, so both methods must change together.
            writer.WriteStartElement("Solution");
            writer.WriteAttributeString("Name", _name);
            writer.WriteAttributeString("Version", VERSION);
            writer.WriteStartElement("ProjectList");
            foreach (Project project in _projectList)
            {
                writer.WriteStartElement("Project");
                writer.WriteAttributeString("Type", project.Type);
                writer.WriteAttributeString("Name", project.Name);
                writer.WriteStartElement("DigitalObjectList");
                foreach (DigitalObject digitalObject in project.DigitalObjectList)
                {
                    writer.WriteStartElement("DigitalObject");
                    // AbsoluteUri is stored, so the Urls in files produced here take the absolute
                    // branch of AbsoluteUrl when they are read back.
                    writer.WriteAttributeString("Url", digitalObject.Uri.AbsoluteUri);
                    writer.WriteAttributeString("Id", digitalObject.Id);
                    writer.WriteAttributeString("Label", digitalObject.Label);
                    writer.WriteEndElement();

                }
                // Closes DigitalObjectList before the thesaurus list opens.
                writer.WriteEndElement();
                writer.WriteStartElement("ThesaurusList");
                foreach (DigitalResource thesaurus in project.ThesaurusList)
                {
                    writer.WriteStartElement("Thesaurus");
                    writer.WriteAttributeString("Url", thesaurus.Uri.AbsoluteUri);
                    writer.WriteEndElement();

                }
                // These two close ThesaurusList and then Project; the two after the loop close
                // ProjectList and Solution.
                writer.WriteEndElement();
                writer.WriteEndElement();
            }
            writer.WriteEndElement();
            writer.WriteEndElement();
            writer.WriteEndDocument();
        }
        String AbsoluteUrl(String url)
        {
            Uri uri;
            if (Uri.TryCreate(url, UriKind.Relative, out uri))
            {
                // Load sets _fileName before Read runs, so this base is the file being loaded.
                Uri baseUri = new Uri(_fileName);
                Uri absoluteUri = new Uri(baseUri, Uri.UnescapeDataString(url));
                url = absoluteUri.AbsoluteUri;
            }
            else if (Uri.TryCreate(url, UriKind.Absolute, out uri))
            {                            
                url = uri.AbsoluteUri;
            }
            return url;
        }       
        void Read(XmlTextReader reader)
        {
            XmlDocument document = new XmlDocument();
            // The whole file is parsed into memory before any field changes, so malformed XML
            // leaves the name and projects as they were.
            document.Load(reader);

            XmlNode node = document.SelectSingleNode("/Solution");
            if (node != null)
            {
                // Version must equal VERSION exactly as a string, so 1.0.1 against 1.0.0 is
                // rejected with the incompatibility IOException below.
                if (node.Attributes["Version"].Value == VERSION)
                {
                    _name = node.Attributes["Name"].Value;
                    // Existing projects are dropped only after the root and version checks have
                    // passed.
                    _projectList.Clear();
                    XmlNodeList projectNodes = node.SelectNodes("ProjectList/Project");
                    foreach (XmlNode projectNode in projectNodes)
                    {
                        // Each project gets this solution as its owner and is filled with its
                        // objects and thesauri before it is appended.
                        Project project = new Project(this);
                        project.Name = projectNode.Attributes["Name"].Value;
                        project.Type = projectNode.Attributes["Type"].Value;
                        XmlNodeList digitalObjectNodes = projectNode.SelectNodes("DigitalObjectList/DigitalObject");
                        foreach (XmlNode digitalObjectNode in digitalObjectNodes)
                        {
                            String uriString = digitalObjectNode.Attributes["Url"].Value;
                            String id = digitalObjectNode.Attributes["Id"].Value;
                            String label = digitalObjectNode.Attributes["Label"].Value;
                            uriString = AbsoluteUrl(uriString);
                            DigitalObject digitalObject = new DigitalObject(uriString,id,label);
                            project.AddDigitalObject(digitalObject);
                        }
                        XmlNodeList thesaurusNodes = projectNode.SelectNodes("ThesaurusList/Thesaurus");
                        foreach (XmlNode thesaurusNode in thesaurusNodes)
                        {
                            String uriString = thesaurusNode.Attributes["Url"].Value;
                            uriString = AbsoluteUrl(uriString);
                            DigitalResource thesaurus = new DigitalResource(uriString);
                            project.AddThesaurus(thesaurus);
                        }
                        _projectList.Add(project);
                    }
                    // A solution just read matches its file, so it starts unmodified.
                    _modified = false;
                    return;
                }
                throw new IOException("La versione della soluzione non è compatibile con questa versione del programma");
            }
            // Reached when the document has no Solution root element.
            throw new IOException("Il file selezionato non sembra un file di soluzione valido");
        }
        /// <summary>
        /// Written as the Version attribute and compared by exact string equality in Read.
        /// </summary>
        static String VERSION = "1.0.0";
    }
}
