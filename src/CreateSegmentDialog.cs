/*
 * Collects a segment count plus a start, end and duration time, each shown as hours, minutes and
 * seconds spinners, and keeps the three times consistent while the user edits them. Editing the
 * start or the duration recomputes the end as start plus duration. Editing the end recomputes the
 * duration and never lets it go below zero. The shared _userGenerated flag lets helper methods
 * write spinner values without their ValueChanged handlers starting further recalculation. Callers
 * set Count, StartTime and Duration before showing the dialog and read them back after an OK
 * result.
 */
namespace AVIndexer
{
    #region Using directives
    using System;
    using System.Drawing;
    using System.ComponentModel;
    using System.Windows.Forms;
    #endregion


    public class CreateSegmentDialog : System.Windows.Forms.Form
    {
        private System.ComponentModel.IContainer components;

        private System.Windows.Forms.NumericUpDown nudCount;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.GroupBox groupBox1;
        private System.Windows.Forms.NumericUpDown nudHH;
        private System.Windows.Forms.Label label2;
        /// <summary>
        /// Minutes and seconds spinners allow 60, one past a valid value, so each handler can see a
        /// step up to 60 and carry it into the next larger unit.
        /// </summary>
        private System.Windows.Forms.NumericUpDown nudSS;
        private System.Windows.Forms.NumericUpDown nudMM;
        private System.Windows.Forms.GroupBox groupBox2;
        private System.Windows.Forms.Label label3;
        private System.Windows.Forms.NumericUpDown nudStartSS;
        private System.Windows.Forms.NumericUpDown nudStartMM;
        private System.Windows.Forms.NumericUpDown nudStartHH;
        private System.Windows.Forms.Button btnOk;
        private System.Windows.Forms.Button btnCancel;
        private System.Windows.Forms.GroupBox groupBox3;
        private System.Windows.Forms.Label label4;
        private System.Windows.Forms.NumericUpDown nudEndSS;
        private System.Windows.Forms.NumericUpDown nudEndMM;
        private System.Windows.Forms.NumericUpDown nudEndHH;
        private System.Windows.Forms.Button btnCurrPos;

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Metodo necessario per il supporto della finestra di progettazione. Non modificare
        /// il contenuto del metodo con l'editor di codice.
        /// </summary>
        private void InitializeComponent()
        {
            this.nudCount = new System.Windows.Forms.NumericUpDown();
            this.label1 = new System.Windows.Forms.Label();
            this.groupBox1 = new System.Windows.Forms.GroupBox();
            this.label2 = new System.Windows.Forms.Label();
            this.nudSS = new System.Windows.Forms.NumericUpDown();
            this.nudMM = new System.Windows.Forms.NumericUpDown();
            this.nudHH = new System.Windows.Forms.NumericUpDown();
            this.groupBox2 = new System.Windows.Forms.GroupBox();
            this.label3 = new System.Windows.Forms.Label();
            this.nudStartSS = new System.Windows.Forms.NumericUpDown();
            this.nudStartMM = new System.Windows.Forms.NumericUpDown();
            this.nudStartHH = new System.Windows.Forms.NumericUpDown();
            this.btnOk = new System.Windows.Forms.Button();
            this.btnCancel = new System.Windows.Forms.Button();
            this.groupBox3 = new System.Windows.Forms.GroupBox();
            this.label4 = new System.Windows.Forms.Label();
            this.nudEndSS = new System.Windows.Forms.NumericUpDown();
            this.nudEndMM = new System.Windows.Forms.NumericUpDown();
            this.nudEndHH = new System.Windows.Forms.NumericUpDown();
            this.btnCurrPos = new System.Windows.Forms.Button();
            ((System.ComponentModel.ISupportInitialize)(this.nudCount)).BeginInit();
            this.groupBox1.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.nudSS)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.nudMM)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.nudHH)).BeginInit();
            this.groupBox2.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.nudStartSS)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.nudStartMM)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.nudStartHH)).BeginInit();
            this.groupBox3.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.nudEndSS)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.nudEndMM)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.nudEndHH)).BeginInit();
            this.SuspendLayout();
            // 
            // nudCount
            // 
            this.nudCount.Location = new System.Drawing.Point(118, 16);
            this.nudCount.Maximum = new decimal(new int[] {
            9999,
            0,
            0,
            0});
            this.nudCount.Minimum = new decimal(new int[] {
            1,
            0,
            0,
            0});
            this.nudCount.Name = "nudCount";
            this.nudCount.Size = new System.Drawing.Size(62, 20);
            this.nudCount.TabIndex = 0;
            this.nudCount.Value = new decimal(new int[] {
            1,
            0,
            0,
            0});
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(13, 18);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(99, 13);
            this.label1.TabIndex = 1;
            this.label1.Text = "Segmenti da creare";
            // 
            // groupBox1
            // 
            this.groupBox1.Controls.Add(this.label2);
            this.groupBox1.Controls.Add(this.nudSS);
            this.groupBox1.Controls.Add(this.nudMM);
            this.groupBox1.Controls.Add(this.nudHH);
            this.groupBox1.Location = new System.Drawing.Point(16, 188);
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.Size = new System.Drawing.Size(232, 53);
            this.groupBox1.TabIndex = 2;
            this.groupBox1.TabStop = false;
            this.groupBox1.Text = "Durata";
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Location = new System.Drawing.Point(10, 22);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(72, 13);
            this.label2.TabIndex = 3;
            this.label2.Text = "Ore, min. sec.";
            // 
            // nudSS
            // 
            this.nudSS.Location = new System.Drawing.Point(182, 19);
            this.nudSS.Maximum = new decimal(new int[] {
            60,
            0,
            0,
            0});
            this.nudSS.Name = "nudSS";
            this.nudSS.Size = new System.Drawing.Size(38, 20);
            this.nudSS.TabIndex = 2;
            this.nudSS.ValueChanged += new System.EventHandler(this.nudSS_ValueChanged);
            // 
            // nudMM
            // 
            this.nudMM.Location = new System.Drawing.Point(138, 19);
            this.nudMM.Maximum = new decimal(new int[] {
            60,
            0,
            0,
            0});
            this.nudMM.Name = "nudMM";
            this.nudMM.Size = new System.Drawing.Size(38, 20);
            this.nudMM.TabIndex = 1;
            this.nudMM.ValueChanged += new System.EventHandler(this.nudMM_ValueChanged);
            // 
            // nudHH
            // 
            this.nudHH.Location = new System.Drawing.Point(94, 19);
            this.nudHH.Maximum = new decimal(new int[] {
            99,
            0,
            0,
            0});
            this.nudHH.Name = "nudHH";
            this.nudHH.Size = new System.Drawing.Size(38, 20);
            this.nudHH.TabIndex = 0;
            this.nudHH.ValueChanged += new System.EventHandler(this.nudHH_ValueChanged);
            // 
            // groupBox2
            // 
            this.groupBox2.Controls.Add(this.btnCurrPos);
            this.groupBox2.Controls.Add(this.label3);
            this.groupBox2.Controls.Add(this.nudStartSS);
            this.groupBox2.Controls.Add(this.nudStartMM);
            this.groupBox2.Controls.Add(this.nudStartHH);
            this.groupBox2.Location = new System.Drawing.Point(16, 42);
            this.groupBox2.Name = "groupBox2";
            this.groupBox2.Size = new System.Drawing.Size(232, 81);
            this.groupBox2.TabIndex = 3;
            this.groupBox2.TabStop = false;
            this.groupBox2.Text = "Inizio";
            // 
            // label3
            // 
            this.label3.AutoSize = true;
            this.label3.Location = new System.Drawing.Point(10, 22);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(72, 13);
            this.label3.TabIndex = 3;
            this.label3.Text = "Ore, min. sec.";
            // 
            // nudStartSS
            // 
            this.nudStartSS.Location = new System.Drawing.Point(182, 19);
            this.nudStartSS.Maximum = new decimal(new int[] {
            60,
            0,
            0,
            0});
            this.nudStartSS.Name = "nudStartSS";
            this.nudStartSS.Size = new System.Drawing.Size(38, 20);
            this.nudStartSS.TabIndex = 2;
            this.nudStartSS.ValueChanged += new System.EventHandler(this.nudStartSS_ValueChanged);
            // 
            // nudStartMM
            // 
            this.nudStartMM.Location = new System.Drawing.Point(138, 19);
            this.nudStartMM.Maximum = new decimal(new int[] {
            60,
            0,
            0,
            0});
            this.nudStartMM.Name = "nudStartMM";
            this.nudStartMM.Size = new System.Drawing.Size(38, 20);
            this.nudStartMM.TabIndex = 1;
            this.nudStartMM.ValueChanged += new System.EventHandler(this.nudStartMM_ValueChanged);
            // 
            // nudStartHH
            // 
            this.nudStartHH.Location = new System.Drawing.Point(94, 19);
            this.nudStartHH.Maximum = new decimal(new int[] {
            99,
            0,
            0,
            0});
            this.nudStartHH.Name = "nudStartHH";
            this.nudStartHH.Size = new System.Drawing.Size(38, 20);
            this.nudStartHH.TabIndex = 0;
            this.nudStartHH.ValueChanged += new System.EventHandler(this.nudStartHH_ValueChanged);
            // 
            // btnOk
            // 
            this.btnOk.Location = new System.Drawing.Point(92, 250);
            this.btnOk.Name = "btnOk";
            this.btnOk.Size = new System.Drawing.Size(75, 23);
            this.btnOk.TabIndex = 4;
            this.btnOk.Text = "Ok";
            this.btnOk.UseVisualStyleBackColor = true;
            this.btnOk.Click += new System.EventHandler(this.btnOk_Click);
            // 
            // btnCancel
            // 
            this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.btnCancel.Location = new System.Drawing.Point(173, 250);
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.Size = new System.Drawing.Size(75, 23);
            this.btnCancel.TabIndex = 5;
            this.btnCancel.Text = "Annulla";
            this.btnCancel.UseVisualStyleBackColor = true;
            this.btnCancel.Click += new System.EventHandler(this.btnCancel_Click);
            // 
            // groupBox3
            // 
            this.groupBox3.Controls.Add(this.label4);
            this.groupBox3.Controls.Add(this.nudEndSS);
            this.groupBox3.Controls.Add(this.nudEndMM);
            this.groupBox3.Controls.Add(this.nudEndHH);
            this.groupBox3.Location = new System.Drawing.Point(16, 129);
            this.groupBox3.Name = "groupBox3";
            this.groupBox3.Size = new System.Drawing.Size(232, 53);
            this.groupBox3.TabIndex = 6;
            this.groupBox3.TabStop = false;
            this.groupBox3.Text = "Fine";
            // 
            // label4
            // 
            this.label4.AutoSize = true;
            this.label4.Location = new System.Drawing.Point(10, 22);
            this.label4.Name = "label4";
            this.label4.Size = new System.Drawing.Size(72, 13);
            this.label4.TabIndex = 3;
            this.label4.Text = "Ore, min. sec.";
            // 
            // nudEndSS
            // 
            this.nudEndSS.Location = new System.Drawing.Point(182, 19);
            this.nudEndSS.Maximum = new decimal(new int[] {
            60,
            0,
            0,
            0});
            this.nudEndSS.Name = "nudEndSS";
            this.nudEndSS.Size = new System.Drawing.Size(38, 20);
            this.nudEndSS.TabIndex = 2;
            this.nudEndSS.ValueChanged += new System.EventHandler(this.nudEndSS_ValueChanged);
            // 
            // nudEndMM
            // 
            this.nudEndMM.Location = new System.Drawing.Point(138, 19);
            this.nudEndMM.Maximum = new decimal(new int[] {
            60,
            0,
            0,
            0});
            this.nudEndMM.Name = "nudEndMM";
            this.nudEndMM.Size = new System.Drawing.Size(38, 20);
            this.nudEndMM.TabIndex = 1;
            this.nudEndMM.ValueChanged += new System.EventHandler(this.nudEndMM_ValueChanged);
            // 
            // nudEndHH
            // 
            this.nudEndHH.Location = new System.Drawing.Point(94, 19);
            this.nudEndHH.Maximum = new decimal(new int[] {
            99,
            0,
            0,
            0});
            this.nudEndHH.Name = "nudEndHH";
            this.nudEndHH.Size = new System.Drawing.Size(38, 20);
            this.nudEndHH.TabIndex = 0;
            this.nudEndHH.ValueChanged += new System.EventHandler(this.nudEndHH_ValueChanged);
            // 
            // btnCurrPos
            // 
            this.btnCurrPos.Location = new System.Drawing.Point(94, 46);
            this.btnCurrPos.Name = "btnCurrPos";
            this.btnCurrPos.Size = new System.Drawing.Size(126, 23);
            this.btnCurrPos.TabIndex = 4;
            this.btnCurrPos.Text = "Posizione corrente";
            this.btnCurrPos.UseVisualStyleBackColor = true;
            this.btnCurrPos.Click += new System.EventHandler(this.btnCurrPos_Click);
            // 
            // CreateSegmentDialog
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.btnCancel;
            this.ClientSize = new System.Drawing.Size(265, 286);
            this.Controls.Add(this.groupBox3);
            this.Controls.Add(this.btnCancel);
            this.Controls.Add(this.btnOk);
            this.Controls.Add(this.groupBox2);
            this.Controls.Add(this.groupBox1);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.nudCount);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "CreateSegmentDialog";
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Crea Segmento";
            this.Load += new System.EventHandler(this.CreateSegmentDialog_Load);
            ((System.ComponentModel.ISupportInitialize)(this.nudCount)).EndInit();
            this.groupBox1.ResumeLayout(false);
            this.groupBox1.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.nudSS)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.nudMM)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.nudHH)).EndInit();
            this.groupBox2.ResumeLayout(false);
            this.groupBox2.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.nudStartSS)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.nudStartMM)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.nudStartHH)).EndInit();
            this.groupBox3.ResumeLayout(false);
            this.groupBox3.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.nudEndSS)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.nudEndMM)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.nudEndHH)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        /// <summary>
        /// Load copies these into the spinners, and btnOk_Click writes Count, StartTime and
        /// Duration back. The end spinners are not loaded from EndTime; they follow from start plus
        /// duration through the handlers.
        /// </summary>
        public uint Count = 1;
        public TimeSpan StartTime = new TimeSpan(0,0,0);
        public TimeSpan EndTime = new TimeSpan(0,1,0);
        public TimeSpan Duration = new TimeSpan(0, 1, 0);
        /// <summary>
        /// True while spinner changes come from the user. Helpers clear it around their own writes
        /// so the handlers return early, and each helper sets it back to true on exit rather than
        /// restoring the earlier value.
        /// </summary>
        bool _userGenerated = true;

        public CreateSegmentDialog()
        {
            InitializeComponent();
        }

        #region Utilities
        TimeSpan GetStartTime()
        {
            return new TimeSpan((int)nudStartHH.Value, (int)nudStartMM.Value, (int)nudStartSS.Value);
        }

        void SetStartTime(TimeSpan ts)
        {
            // Truncated TotalHours folds whole days into the hours spinner, so 1.02:00:00 shows as
            // 26 hours. Minutes and Seconds are only the leftover components.
            nudStartHH.Value = (int)ts.TotalHours;
            nudStartMM.Value = ts.Minutes;
            nudStartSS.Value = ts.Seconds;
        }

        TimeSpan GetEndTime()
        {
            return new TimeSpan((int)nudEndHH.Value, (int)nudEndMM.Value, (int)nudEndSS.Value);
        }

        void SetEndTime(TimeSpan ts)
        {
            // Hours are capped at the spinner's Maximum of 99. For example, 98:30:00 plus 2:00:00
            // gives 100:30:00, which is shown as 99:30:00.
            nudEndHH.Value = Math.Min((int)ts.TotalHours, nudEndHH.Maximum);
            nudEndMM.Value = ts.Minutes;
            nudEndSS.Value = ts.Seconds;
        }

        TimeSpan GetDuration()
        {
            return new TimeSpan((int)nudHH.Value, (int)nudMM.Value, (int)nudSS.Value);
        }

        void SetDuration(TimeSpan ts)
        {
            // Handlers are suppressed while the three spinners are written one at a time, so a
            // half-updated mix of old and new values never triggers AdjustEndTime.
            _userGenerated = false;
            nudHH.Value = (int)ts.TotalHours;
            nudMM.Value = ts.Minutes;
            nudSS.Value = ts.Seconds;
            _userGenerated = true;
        }

        /// <summary>
        /// Worked example: a start of 0:59:30 plus a duration of 0:01:00 gives 1:00:30, which
        /// SetEndTime splits into 1, 0 and 30.
        /// </summary>
        private void AdjustEndTime()
        {
            _userGenerated = false;
            SetEndTime(GetStartTime() + GetDuration());
            _userGenerated = true;
        }

        private void AdjustStartTime()
        {
            _userGenerated = false;
            SetStartTime(GetEndTime() - GetDuration());
            _userGenerated = true;
        }

        /// <summary>
        /// End changed: keep the start and recompute the duration as end minus start. An end
        /// before the start is put back at the start, so the duration is zero.
        /// </summary>
        private void AdjustDuration()
        {
            _userGenerated = false;
            // Example: with a start of 0:10:00, lowering the end to 0:05:00 puts the end back to
            // 0:10:00 and sets the duration to 0:00:00.
            if (GetEndTime() < GetStartTime())
                SetEndTime(GetStartTime());
            SetDuration(GetEndTime() - GetStartTime());
            _userGenerated = true;
        }

        #endregion

        #region Event Handlers
        private void nudSS_ValueChanged(object sender, System.EventArgs e)
        {
            if(!_userGenerated)
                return;

            // A step up from 59 reaches 60, so seconds reset to 0 and a minute is added. The
            // increment fires nudMM's own handler, which may carry again into hours.
            if (nudSS.Value == 60)
            {
                nudSS.Value = 0;
                ++nudMM.Value;
            }
            AdjustEndTime();
        }

        private void nudMM_ValueChanged(object sender, System.EventArgs e)
        {
            if (!_userGenerated)
                return;

            // At 60 minutes with hours already at Maximum, a carry would exceed the hours range,
            // so minutes are held at 59 instead.
            if (nudMM.Value == 60 && nudHH.Value == nudHH.Maximum)
                nudMM.Value = 59;
            if (nudMM.Value == 60)
            {
                nudMM.Value = 0;
                ++nudHH.Value;
            }
            AdjustEndTime();
        }

        private void nudHH_ValueChanged(object sender, System.EventArgs e)
        {
            if (!_userGenerated)
                return;

            // Hours need no carry because the hours spinner is the largest unit.
            AdjustEndTime();
        }

        private void nudStartSS_ValueChanged(object sender, System.EventArgs e)
        {
            if (!_userGenerated)
                return;

            if (nudStartSS.Value == 60)
            {
                nudStartSS.Value = 0;
                ++nudStartMM.Value;
            }
            // Editing the start keeps the duration fixed and moves the end.
            AdjustEndTime();
        }

        private void nudStartMM_ValueChanged(object sender, System.EventArgs e)
        {
            if (!_userGenerated)
                return;

            if (nudStartMM.Value == 60 && nudStartHH.Value == nudStartHH.Maximum)
                nudStartMM.Value = 59;
            if (nudStartMM.Value == 60)
            {
                nudStartMM.Value = 0;
                ++nudStartHH.Value;
            }
            AdjustEndTime();
        }

        private void nudStartHH_ValueChanged(object sender, System.EventArgs e)
        {
            if (!_userGenerated)
                return;

            AdjustEndTime();
        }

        private void nudEndHH_ValueChanged(object sender, System.EventArgs e)
        {
            if (!_userGenerated)
                return;

            // Editing the end keeps the start fixed and recomputes the duration.
            AdjustDuration();
        }

        private void nudEndMM_ValueChanged(object sender, System.EventArgs e)
        {
            if (!_userGenerated)
                return;

            if (nudEndMM.Value == 60 && nudEndHH.Value == nudEndHH.Maximum)
                nudEndMM.Value = 59;
            if (nudEndMM.Value == 60)
            {
                nudEndMM.Value = 0;
                ++nudEndHH.Value;
            }
            AdjustDuration();
        }

        private void nudEndSS_ValueChanged(object sender, System.EventArgs e)
        {
            if (!_userGenerated)
                return;

            if (nudEndSS.Value == 60)
            {
                nudEndSS.Value = 0;
                ++nudEndMM.Value;
            }
            AdjustDuration();
        }

        #endregion

        private void btnOk_Click(object sender, System.EventArgs e)
        {
            // nudCount's range of 1 to 9999 keeps the uint cast non-negative.
            Count = (uint)nudCount.Value;
            StartTime = new TimeSpan((int)nudStartHH.Value, (int)nudStartMM.Value, (int)nudStartSS.Value);
            Duration = new TimeSpan((int)nudHH.Value, (int)nudMM.Value, (int)nudSS.Value);
            // Only Count, StartTime and Duration are written back; the end time is implied by
            // them.
            this.DialogResult = DialogResult.OK;
            this.Close();
        }

        private void btnCancel_Click(object sender, System.EventArgs e)
        {

            // The designer also gives this button DialogResult Cancel and makes it the form's
            // CancelButton, so pressing Escape ends up here too.
            this.DialogResult = DialogResult.Cancel;
            this.Close();
        }

        private void CreateSegmentDialog_Load(object sender, System.EventArgs e)
        {
            // Each assignment fires its spinner's handler while _userGenerated is true, so the end
            // spinners are recomputed from start plus duration as these lines run. Hours is used
            // rather than TotalHours, so a whole-day part of a field is not shown.
            nudCount.Value = Count;
            nudStartHH.Value = StartTime.Hours;
            nudStartMM.Value = StartTime.Minutes;
            nudStartSS.Value = StartTime.Seconds;
            nudHH.Value = Duration.Hours;
            nudMM.Value = Duration.Minutes;
            nudSS.Value = Duration.Seconds;
        }

        private void btnCurrPos_Click(object sender, System.EventArgs e)
        {
            // Owner must be a MainForm, otherwise the cast throws. The value returned by
            // GetMediaCurrentTime is treated as milliseconds.
            MainForm form = (MainForm)Owner;
            int time = form.ActiveForm.GetMediaCurrentTime();
            TimeSpan ts = TimeSpan.FromMilliseconds(time);
            // SetStartTime leaves _userGenerated set, so the start handlers run and the end moves
            // to keep the duration unchanged.
            SetStartTime(ts);
        }

    }

}
