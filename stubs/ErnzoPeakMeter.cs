// Stand-in for the Ernzo peak meter control: one bar per value given to SetData, green up to the
// first level of SetRange, yellow up to the second, red above; Start(ms) sets how often it redraws.
using System;
using System.Drawing;
using System.Windows.Forms;

namespace Ernzo.WinForms.Controls
{
    public class PeakMeterCtrl : Control
    {
        private int[] levels = new int[0];
        private int normal = 40, warning = 70, maximum = 100;
        private readonly Timer refresh = new Timer();

        public PeakMeterCtrl()
        {
            DoubleBuffered = true;
            BackColor = Color.Black;
            refresh.Tick += delegate { Invalidate(); };
        }

        public void SetRange(int normalLevel, int warningLevel, int maxLevel)
        {
            normal = normalLevel; warning = warningLevel; maximum = maxLevel;
        }

        public void Start(int delay)
        {
            refresh.Interval = delay;
            refresh.Start();
        }

        public void SetData(int[] values, int offset, int count)
        {
            int[] copy = new int[count];
            Array.Copy(values, offset, copy, 0, count);
            levels = copy;
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            int[] bars = levels;
            if (bars.Length == 0) { return; }
            int width = ClientSize.Width / bars.Length;
            for (int i = 0; i < bars.Length; i++)
            {
                int level = Math.Min(Math.Max(bars[i], 0), maximum);
                int height = ClientSize.Height * level / maximum;
                Brush brush = level <= normal ? Brushes.LimeGreen : level <= warning ? Brushes.Yellow : Brushes.Red;
                e.Graphics.FillRectangle(brush, i * width + 1, ClientSize.Height - height, width - 2, height);
            }
        }
    }
}
