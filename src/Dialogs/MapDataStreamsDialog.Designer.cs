namespace AVIndexer.Dialogs {
  partial class MapDataStreamsDialog {
    /// <summary>
    /// Required designer variable.
    /// </summary>
    private System.ComponentModel.IContainer components = null;

    /// <summary>
    /// Clean up any resources being used.
    /// </summary>
    /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
    protected override void Dispose(bool disposing) {
      if (disposing && (components != null)) {
        components.Dispose();
      }
      base.Dispose(disposing);
    }

    #region Windows Form Designer generated code

    /// <summary>
    /// Required method for Designer support - do not modify
    /// the contents of this method with the code editor.
    /// </summary>
    private void InitializeComponent() {
      this.treeViewAdv1 = new Aga.Controls.Tree.TreeViewAdv();
      this.treeColumn1 = new Aga.Controls.Tree.TreeColumn();
      this.treeColumn2 = new Aga.Controls.Tree.TreeColumn();
      this.treeColumn3 = new Aga.Controls.Tree.TreeColumn();
      this.nodeTextBox1 = new Aga.Controls.Tree.NodeControls.NodeTextBox();
      this.nodeComboBox1 = new Aga.Controls.Tree.NodeControls.NodeComboBox();
      this.nodeTextBox2 = new Aga.Controls.Tree.NodeControls.NodeTextBox();
      this.SuspendLayout();
      // 
      // treeViewAdv1
      // 
      this.treeViewAdv1.BackColor = System.Drawing.SystemColors.Window;
      this.treeViewAdv1.Columns.Add(this.treeColumn1);
      this.treeViewAdv1.Columns.Add(this.treeColumn2);
      this.treeViewAdv1.Columns.Add(this.treeColumn3);
      this.treeViewAdv1.DefaultToolTipProvider = null;
      this.treeViewAdv1.DragDropMarkColor = System.Drawing.Color.Black;
      this.treeViewAdv1.LineColor = System.Drawing.SystemColors.ControlDark;
      this.treeViewAdv1.Location = new System.Drawing.Point(12, 12);
      this.treeViewAdv1.Model = null;
      this.treeViewAdv1.Name = "treeViewAdv1";
      this.treeViewAdv1.NodeControls.Add(this.nodeTextBox1);
      this.treeViewAdv1.NodeControls.Add(this.nodeComboBox1);
      this.treeViewAdv1.NodeControls.Add(this.nodeTextBox2);
      this.treeViewAdv1.SelectedNode = null;
      this.treeViewAdv1.ShowLines = false;
      this.treeViewAdv1.ShowPlusMinus = false;
      this.treeViewAdv1.Size = new System.Drawing.Size(546, 318);
      this.treeViewAdv1.TabIndex = 0;
      this.treeViewAdv1.Text = "treeViewAdv1";
      this.treeViewAdv1.UseColumns = true;
      // 
      // treeColumn1
      // 
      this.treeColumn1.Header = "Uri sorgente";
      this.treeColumn1.SortOrder = System.Windows.Forms.SortOrder.None;
      this.treeColumn1.TooltipText = null;
      this.treeColumn1.Width = 220;
      // 
      // treeColumn2
      // 
      this.treeColumn2.Header = "Gestione";
      this.treeColumn2.SortOrder = System.Windows.Forms.SortOrder.None;
      this.treeColumn2.TooltipText = null;
      this.treeColumn2.Width = 100;
      // 
      // treeColumn3
      // 
      this.treeColumn3.Header = "Uri destinazione";
      this.treeColumn3.SortOrder = System.Windows.Forms.SortOrder.None;
      this.treeColumn3.TooltipText = null;
      this.treeColumn3.Width = 220;
      // 
      // nodeTextBox1
      // 
      this.nodeTextBox1.DataPropertyName = "SourceUri";
      this.nodeTextBox1.IncrementalSearchEnabled = true;
      this.nodeTextBox1.LeftMargin = 3;
      this.nodeTextBox1.ParentColumn = this.treeColumn1;
      // 
      // nodeComboBox1
      // 
      this.nodeComboBox1.DataPropertyName = "ControlGroup";
      this.nodeComboBox1.DropDownItems.Add("M (Gestito)");
      this.nodeComboBox1.DropDownItems.Add("X (XML incoporato)");
      this.nodeComboBox1.DropDownItems.Add("R (Redirezione)");
      this.nodeComboBox1.DropDownItems.Add("E (Riferimento)");
      this.nodeComboBox1.EditEnabled = true;
      this.nodeComboBox1.IncrementalSearchEnabled = true;
      this.nodeComboBox1.LeftMargin = 3;
      this.nodeComboBox1.ParentColumn = this.treeColumn2;
      // 
      // nodeTextBox2
      // 
      this.nodeTextBox2.DataPropertyName = "DestUri";
      this.nodeTextBox2.EditEnabled = true;
      this.nodeTextBox2.IncrementalSearchEnabled = true;
      this.nodeTextBox2.LeftMargin = 3;
      this.nodeTextBox2.ParentColumn = this.treeColumn3;
      // 
      // MapDataStreamsDialog
      // 
      this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
      this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
      this.ClientSize = new System.Drawing.Size(573, 390);
      this.Controls.Add(this.treeViewAdv1);
      this.Name = "MapDataStreamsDialog";
      this.Text = "MapDataStreamsDialog";
      this.Load += new System.EventHandler(this.MapDataStreamsDialog_Load);
      this.ResumeLayout(false);

    }

    #endregion

    private Aga.Controls.Tree.TreeViewAdv treeViewAdv1;
    private Aga.Controls.Tree.TreeColumn treeColumn1;
    private Aga.Controls.Tree.TreeColumn treeColumn2;
    private Aga.Controls.Tree.TreeColumn treeColumn3;
    private Aga.Controls.Tree.NodeControls.NodeTextBox nodeTextBox1;
    private Aga.Controls.Tree.NodeControls.NodeComboBox nodeComboBox1;
    private Aga.Controls.Tree.NodeControls.NodeTextBox nodeTextBox2;
  }
}
