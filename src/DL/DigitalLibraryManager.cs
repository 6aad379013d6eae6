using System;
using System.Collections.Generic;
using System.Net;
using System.Windows.Forms;

namespace AVIndexer.DL
{
    /// <summary>
    /// Opens one library at a time and keeps its collection tree model. The recently used list is
    /// shared by every instance for the life of the process; the credential cache can be shared by
    /// assigning one.
    /// </summary>
    public class DigitalLibraryManager
    {
        private static List<Uri> _mostRecentlyUsedUriList = new List<Uri>();
        private IDigitalLibrary _digitalLibrary;
        private DigitalLibraryTreeModel _model;
        public CredentialCache CredentialCache = new CredentialCache();

        /// <summary>
        /// Null until a library is opened, and after one failed to open.
        /// </summary>
        public IDigitalLibrary DigitalLibrary
        {
            get { return _digitalLibrary; }
        }

        public DigitalLibraryTreeModel Model
        {
            get { return _model; }
        }

        public List<Uri> MostRecentlyUsedUriList
        {
            get { return _mostRecentlyUsedUriList; }
        }

        public void OpenFileSystemRepository(Uri url)
        {
            FileSystemRepository repository = new FileSystemRepository();
            try
            {
                repository.Open(url.LocalPath);
                SetDigitalLibrary(repository, url);
            }
            catch (Exception ex)
            {
                SetDigitalLibrary(null, url);
                MessageBox.Show(ex.Message, "Apri archivio", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        /// <summary>
        /// Uses the cached credential for the URL, else asks one with OpenDigitalLibraryDialog; a
        /// credential is remembered only once the server has taken it, and a refused one is
        /// forgotten. Cancelling leaves no library open, without a message.
        /// </summary>
        public void OpenFedoraRepository(Uri url)
        {
            NetworkCredential credential = CredentialCache.GetCredential(url, "Basic");
            bool remember = false;
            if (credential == null)
            {
                OpenDigitalLibraryDialog dlg = new OpenDigitalLibraryDialog();
                dlg.Protocol = url.Scheme;
                dlg.Port = (uint)url.Port;
                dlg.Host = url.Host;
                dlg.Context = url.PathAndQuery.Trim('/');
                if (dlg.ShowDialog() != DialogResult.OK)
                {
                    dlg.Dispose();
                    SetDigitalLibrary(null, url);
                    return;
                }
                credential = new NetworkCredential(dlg.UserName, dlg.Password);
                remember = dlg.RememberCredential;
                dlg.Dispose();
            }
            FedoraRepository repository = new FedoraRepository();
            try
            {
                repository.Open(url, credential.UserName, credential.Password);
            }
            catch (Exception ex)
            {
                CredentialCache.Remove(url, "Basic");
                SetDigitalLibrary(null, url);
                MessageBox.Show(ex.Message, "Apri archivio", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }
            if (remember)
                CredentialCache.Add(url, "Basic", credential);
            SetDigitalLibrary(repository, url);
        }

        private void SetDigitalLibrary(IDigitalLibrary digitalLibrary, Uri url)
        {
            _digitalLibrary = digitalLibrary;
            _model = null;
            if (digitalLibrary == null)
                return;
            _model = new DigitalLibraryTreeModel(DigitalLibraryTreeModel.Filter.Collections);
            _model.Repository = digitalLibrary;
            if (!_mostRecentlyUsedUriList.Contains(url))
                _mostRecentlyUsedUriList.Add(url);
        }
    }
}
