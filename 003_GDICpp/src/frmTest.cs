/*
 * Turns a fixed list of coordinate pairs into points, shifts them into the picture box, passes
 * them through Caller.mergePoints and draws them as connected red segments. The button handler
 * builds m_Verts and invalidates pbView, and the Paint handler reads m_Verts to draw.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace GDICpp
{
    internal partial class frmTest : Form
    {

        public frmTest()
        {
            InitializeComponent();
        }


        public enum ShapeType
        {
            Line = 0,
            Ellipse = 1,
            Arc = 2,
            Polygon = 3,
            Rectangle = 4
        }

        /// <summary>
        /// Starts empty, so nothing is drawn until the button is clicked; each click assigns a new
        /// array.
        /// </summary>
        PointF[] m_Verts = new PointF[0];

        private void pbView_Paint(object sender, PaintEventArgs e)
        {
            // Starts at 1 so each point joins the one before it; no segment closes the last point
            // back to the first.
            for (int i = 1; i < m_Verts.Length; i++)
            {
                // Only the end point is tested, and only against the right and bottom edges.
                if (m_Verts[i].X > pbView.Width || m_Verts[i].Y > pbView.Height)
                    continue;
                e.Graphics.DrawLine(Pens.Red, m_Verts[i - 1], m_Verts[i]);
            }
        }


        private void button1_Click(object sender, EventArgs e)
        {
            // Values alternate x, y, so vertex i uses elements 2i and 2i+1.
            double[] raw_polygon_doubles = new double[]
{
    23664.36, 9312.154, 23671.57, 9319.243, 23680.61, 9323.788, 23690.6, 9325.355,
    23700.6, 9323.793, 23709.63, 9319.252, 23716.85, 9312.166, 23721.55, 9303.213,
    23723.3, 9293.251, 23721.92, 9283.231, 23717.54, 9274.115, 23710.58, 9266.772,
    23708.16, 9261.453, 23710.56, 9256.123, 23717.49, 9248.766, 23721.84, 9239.645,
    23723.2, 9229.629, 23721.44, 9219.677, 23716.72, 9210.739, 23709.49, 9203.67,
    23700.46, 9199.146, 23690.47, 9197.598, 23680.48, 9199.175, 23671.46, 9203.725,
    23664.26, 9210.814, 23659.56, 9219.766, 23657.83, 9229.723, 23659.21, 9239.734,
    23663.59, 9248.844, 23670.55, 9256.18, 23672.96, 9261.5, 23670.57, 9266.829,
    23667.91, 9269.125, 23665.52, 9271.693, 23660.17, 9273.899, 23654.96, 9271.388,
    23652.09, 9268.029, 23648.8, 9265.088, 23646.42, 9260.284, 23648.09, 9255.191,
    23653.94, 9246.807, 23656.92, 9237.024, 23656.73, 9226.8, 23653.39, 9217.135,
    23647.23, 9208.974, 23638.85, 9203.115, 23629.06, 9200.133, 23618.84, 9200.317,
    23609.17, 9203.652, 23601.01, 9209.811, 23595.63, 9211.642, 23590.63, 9208.939,
    23583.78, 9201.646, 23575.05, 9196.767, 23565.25, 9194.756, 23555.3, 9195.803,
    23546.13, 9199.811, 23538.61, 9206.401, 23533.43, 9214.961, 23531.07, 9224.686,
    23531.78, 9234.666, 23535.46, 9243.967, 23541.79, 9251.718, 23550.16, 9257.192,
    23559.8, 9259.879, 23569.8, 9259.525, 23579.22, 9256.164, 23587.19, 9250.111,
    23592.56, 9248.281, 23597.56, 9250.981, 23600.72, 9254.913, 23604.45, 9258.311,
    23606.83, 9263.115, 23605.16, 9268.21, 23599.21, 9276.805, 23596.27, 9286.841,
    23596.65, 9297.291, 23600.31, 9307.086, 23606.88, 9315.224, 23615.68, 9320.873,
    23625.81, 9323.455, 23636.24, 9322.705, 23645.9, 9318.701, 23653.8, 9311.853,
    23659.15, 9309.646, 23664.36, 9310.054
};

            m_Verts = new PointF[raw_polygon_doubles.Length / 2];

            // The starting value is above every coordinate in this data, so the first point always
            // replaces it.
            float minx = 999999;
            float miny = 999999;
            for (int i = 0; i < m_Verts.Length; i++)
            {
                float x = (float)raw_polygon_doubles[i * 2 + 0];
                float y = (float)raw_polygon_doubles[i * 2 + 1];
                if (x < minx)
                    minx = x;
                if (y < miny)
                    miny = y;
            }
            for (int i = 0; i < m_Verts.Length; i++)
            {
                // The 0.5 is added before subtracting the minimum, and 10 leaves a margin. For
                // example, the first x is 23664.36 + 0.5 − 23531.07 + 10 ≈ 143.79, and the first y
                // is 9312.154 + 0.5 − 9194.756 + 10 ≈ 127.90.
                float x = (float)(raw_polygon_doubles[i * 2 + 0] + 0.5);
                float y = (float)(raw_polygon_doubles[i * 2 + 1] + 0.5);
                x = x - minx+ 10;
                y = y - miny+ 10;
                m_Verts[i].X = x;
                m_Verts[i].Y = y;
            }


            // Paint draws the array returned here, not the shifted points.
            m_Verts = Caller.mergePoints(m_Verts, 3);


            // Queues a repaint, which runs pbView_Paint with the new m_Verts.
            pbView.Invalidate();
        }
    }
}
