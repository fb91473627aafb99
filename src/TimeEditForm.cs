namespace Youtube_my
{
    using System;
    using System.Windows.Forms;

    /// <summary>
    /// диалог перехода к времени ролика: часы, минуты, секунды
    /// </summary>
    public class TimeEditForm : Form
    {
        private readonly int totalSeconds;
        private readonly NumericUpDown hours, minutes, seconds;

        /// <summary>
        /// totalSeconds is the limit that OK checks against; currentSeconds only fills the fields.
        /// </summary>
        public TimeEditForm(int totalSeconds, int currentSeconds)
        {
            this.totalSeconds = totalSeconds;
            Text = "Перейти к времени";
            FlowLayoutPanel panel = new FlowLayoutPanel { Dock = DockStyle.Fill };
            hours = new NumericUpDown { Maximum = 99, Width = 50, AccessibleName = "Часы" };
            minutes = new NumericUpDown { Maximum = 59, Width = 50, AccessibleName = "Минуты" };
            seconds = new NumericUpDown { Maximum = 59, Width = 50, AccessibleName = "Секунды" };
            Button ok = new Button { Text = "OK" };
            Button cancel = new Button { Text = "Отмена", DialogResult = DialogResult.Cancel };
            ok.Click += ok_Click;
            panel.Controls.AddRange(new Control[] { hours, minutes, seconds, ok, cancel });
            Controls.Add(panel);
            AcceptButton = ok;
            CancelButton = cancel;
            Width = 400;
            Height = 100;
            StartPosition = FormStartPosition.CenterParent;
            SetTimeFromSeconds(currentSeconds);
        }

        /// <summary>
        /// The largest value, 99:59:59, is 359999 seconds, so the int never overflows.
        /// </summary>
        public int TotalSeconds => (int)(hours.Value * 3600 + minutes.Value * 60 + seconds.Value);

        public void SetTimeFromSeconds(int s)
        {
            // Hours are capped at 99 because NumericUpDown throws above its Maximum, and a
            // negative s throws too. Example: 3725 gives 1, 2 and 5.
            hours.Value = Math.Min(s / 3600, 99);
            minutes.Value = s / 60 % 60;
            seconds.Value = s % 60;
        }

        private void ok_Click(object sender, EventArgs e)
        {
            // время дальше конца ролика не принимается, диалог остается открытым
            if (TotalSeconds > totalSeconds)
            {
                MessageBox.Show("Время больше длины ролика: " + TimeSpan.FromSeconds(totalSeconds), "Перейти к времени");
                return;
            }
            // Setting DialogResult closes the modal dialog; the early return above leaves it open.
            DialogResult = DialogResult.OK;
        }
    }
}
