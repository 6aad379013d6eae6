/*
 * Creates an empty tree model when the form loads, so the three-column mapping grid starts with no
 * rows.
 */
using System;
using System.Windows.Forms;
using Aga.Controls.Tree;

namespace AVIndexer.Dialogs {
  public partial class MapDataStreamsDialog : Form {
    public MapDataStreamsDialog() {
      InitializeComponent();
    }
    private void MapDataStreamsDialog_Load(object sender, EventArgs e) {
      TreeModel treeModel = new TreeModel();
      treeViewAdv1.Model = treeModel;
    }
  }
}
