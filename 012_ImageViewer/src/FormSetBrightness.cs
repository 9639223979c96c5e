/*
 * Lets the user adjust an ImageDisplay2's brightness filter in an always-on-top tool window. The
 * constructor loads the current values into a checkbox and a 0–1000 track bar, then wires
 * handlers. Each change writes both settings back and raises SettingChanged.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace ImageViewer;

internal class FormSetBrightness : Form
{
    readonly ImageDisplay2 _imageDisplay2;
    TrackBar trackBar2;
    Label label2;
    CheckBox checkBox1;

    /// <summary>
    /// Required designer variable.
    /// </summary>
    IContainer components = null;

    public FormSetBrightness(ImageDisplay2 imageDisplay2)
    {
        InitializeComponent();

        this._imageDisplay2 = imageDisplay2;
        // WhitePoint.Y is scaled by 1000 to fit the bar, so 0.25 becomes 250; a value outside 0–1
        // would make the Value setter throw.
        trackBar2.Value = (int)(imageDisplay2.WhitePoint.Y * 1000);
        label2.Text = $"{imageDisplay2.WhitePoint.Y:F3}";
        // Handlers are attached only after the initial values are set, so loading them does not
        // trigger a write-back.
        trackBar2.ValueChanged += TrackBarValueChanged;
        checkBox1.Checked = _imageDisplay2.EnhanceBrightness;
        checkBox1.CheckedChanged += TrackBarValueChanged;
    }

    private void TrackBarValueChanged(object sender, EventArgs e)
    {
        _imageDisplay2.EnhanceBrightness = checkBox1.Checked;
        // Reverses the scaling, so 250 gives 0.25, and X stays 0.
        _imageDisplay2.WhitePoint = new PointF(0, trackBar2.Value / 1000F);
        _imageDisplay2.BlackPoint = new PointF(1, 1);
        label2.Text = $"{_imageDisplay2.WhitePoint.Y:F3}";

        OnSettingChanged();
    }

    protected virtual void OnSettingChanged()
    {
        this.SettingChanged?.Invoke(this, EventArgs.Empty);
    }

    public event EventHandler SettingChanged;

    /// <summary>
    /// Clean up any resources being used.
    /// </summary>
    /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
    protected override void Dispose(bool disposing)
    {
        if (disposing && (components != null))
        {
            components.Dispose();
        }
        base.Dispose(disposing);
    }

    private void InitializeComponent()
    {
        trackBar2 = new TrackBar();
        label2 = new Label();
        checkBox1 = new CheckBox();
        ((ISupportInitialize)trackBar2).BeginInit();
        SuspendLayout();
        // 
        // trackBar2
        // 
        trackBar2.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
        trackBar2.LargeChange = 100;
        trackBar2.Location = new Point(12, 79);
        trackBar2.Maximum = 1000;
        trackBar2.Name = "trackBar2";
        trackBar2.Size = new Size(597, 69);
        trackBar2.SmallChange = 10;
        trackBar2.TabIndex = 1;
        trackBar2.TickFrequency = 100;
        // 
        // label2
        // 
        label2.AutoSize = true;
        label2.Location = new Point(23, 114);
        label2.Name = "label2";
        label2.Size = new Size(122, 24);
        label2.TabIndex = 2;
        label2.Text = "WhitePoint Y";
        // 
        // checkBox1
        // 
        checkBox1.AutoSize = true;
        checkBox1.Location = new Point(23, 29);
        checkBox1.Name = "checkBox1";
        checkBox1.Size = new Size(72, 28);
        checkBox1.TabIndex = 3;
        checkBox1.Text = "启用";
        checkBox1.UseVisualStyleBackColor = true;
        // 
        // FormSetBrightness
        // 
        AutoScaleDimensions = new SizeF(11F, 24F);
        AutoScaleMode = AutoScaleMode.Font;
        ClientSize = new Size(621, 183);
        Controls.Add(checkBox1);
        Controls.Add(label2);
        Controls.Add(trackBar2);
        FormBorderStyle = FormBorderStyle.FixedToolWindow;
        Name = "FormSetBrightness";
        StartPosition = FormStartPosition.CenterParent;
        Text = "亮度滤镜";
        TopMost = true;
        ((ISupportInitialize)trackBar2).EndInit();
        ResumeLayout(false);
        PerformLayout();
    }
}
