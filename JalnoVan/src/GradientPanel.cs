/*
 * Paints a panel with a horizontal two-colour gradient and puts a white title label at the top
 * left and a flat "X" button at the top right, so it can serve as a custom title bar. Clicking the
 * button only raises CloseButtonClicked, and closing is left to subscribers. The parameterless
 * constructor builds both child controls. The colour constructor chains to it first and then
 * stores the colours that OnPaint reads on every repaint.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;

namespace JalnoVan
{
    public class GradientPanel : Panel
    {
        private Button closeButton; // 右上角的关闭按钮
        private Label titleLabel; // 标题标签
        public event EventHandler CloseButtonClicked;//关闭按钮被点击

        private Color startColor;
        private Color endColor;
        private Color StartColor
        {
            get { return startColor; }
            set { startColor = value; }
        }
        private Color EndColor
        {
            get { return endColor; }
            set { endColor = value; }
        }
        // 构造函数，由用户指定渐变色
        public GradientPanel(Color _startColor, Color _endColor) : this()
        {
            startColor = _startColor;
            endColor = _endColor;
        }
        public GradientPanel()
        {
            // Each repaint is drawn off-screen first, so the gradient fill does not flicker.
            this.DoubleBuffered = true;//开启双缓冲
            InitializeTitleLabel();
            InitializeCloseButton();
        }
        /// <summary>
        /// 标签在父容器中的文字
        /// </summary>
        public string Title
        {
            get { return titleLabel.Text; }
            set { titleLabel.Text = value; }
        }
        /// <summary>
        /// 设置标题标签
        /// </summary>
        private void InitializeTitleLabel()
        {
            titleLabel = new Label
            {
                Text = "我的标题栏",
                AutoSize = true,//随文字长度自动变化大小
                Location = new Point(5, 10), // 设置左上角位置
                ForeColor = Color.White, // 设置字体颜色
                Anchor = AnchorStyles.Top | AnchorStyles.Left, // 锚定到左上角
            };
            this.Controls.Add(titleLabel);
        }
        /// <summary>
        /// 右上角的关闭X
        /// </summary>
        private void InitializeCloseButton()
        {
            closeButton = new Button
            {
                Text = "X",
                Font = new Font(this.Font.FontFamily, 8, FontStyle.Bold), // 设置字体
                BackColor = Color.FromArgb(119, 119, 119), // 设置背景颜色
                ForeColor = Color.White, // 设置字体颜色
                FlatStyle = FlatStyle.Flat, // 设置按钮样式为平面
                Size = new Size(20, 20), // 较大的尺寸

                Location = new Point(this.Width - 25, 5), // 改变按钮的位置
                Anchor = AnchorStyles.Top | AnchorStyles.Right, // 设置Anchor属性
            };
            // The null-conditional call skips raising the event when nobody has subscribed.
            closeButton.Click += (sender, e) =>
            {
                // 当按钮被点击时，引发事件
                CloseButtonClicked?.Invoke(this, EventArgs.Empty);
            };
            this.Controls.Add(closeButton);
        }

        /// <summary>
        /// Keeps the button 5 px from the right and top edges: at a width of 300 with the 20 px
        /// button, x = 300 - 20 - 5 = 275.
        /// </summary>
        protected override void OnResize(EventArgs eventargs)
        {
            base.OnResize(eventargs);
            // 确保按钮的位置会在面板尺寸变化时保持右上角的位置
            closeButton.Location = new Point(this.Width - closeButton.Width - 5, 5);
        }
        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            Color sColor = StartColor; // 获取起始颜色
            Color eColor = EndColor; // 获取结束颜色
            // 创建从左到右的线性渐变画刷
            using (LinearGradientBrush brush = new LinearGradientBrush(
                this.ClientRectangle, // 绘制矩形区域
                sColor,
                eColor, //结束颜色
                LinearGradientMode.Horizontal)) // 渐变方向
            {
                // The brush spans ClientRectangle, so the start colour is at the left edge and the
                // end colour at the right edge at any size.
                e.Graphics.FillRectangle(brush, this.ClientRectangle); // 填充矩形
            }
        }
    }
}
