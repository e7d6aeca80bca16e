// Stand-in for Stimulsoft.Controls.Win.DotNetBar (the toolbar items of the Stimulsoft viewer):
// a Bar shows its Items as plain buttons.
using System;
using System.Collections.ObjectModel;
using System.Windows.Forms;

namespace Stimulsoft.Controls.Win.DotNetBar
{
    public class BaseItem
    {
        public string Name { get; set; } = "";
        public string Text { get; set; } = "";
        public bool Enabled { get; set; } = true;
        public bool Visible { get; set; } = true;
    }

    public class ButtonItem : BaseItem
    {
        public event EventHandler Click;

        internal void RaiseClick() => Click?.Invoke(this, EventArgs.Empty);
    }

    public class SubItemsCollection : Collection<BaseItem>
    {
        readonly Bar owner;

        internal SubItemsCollection(Bar owner) { this.owner = owner; }

        public BaseItem this[string name]
        {
            get
            {
                foreach (BaseItem item in this) if (item.Name == name) return item;
                return null;
            }
        }

        public void Remove(string name)
        {
            BaseItem item = this[name];
            if (item != null) Remove(item);
        }

        protected override void InsertItem(int index, BaseItem item) { base.InsertItem(index, item); owner.ShowItems(); }
        protected override void RemoveItem(int index) { base.RemoveItem(index); owner.ShowItems(); }
        protected override void SetItem(int index, BaseItem item) { base.SetItem(index, item); owner.ShowItems(); }
        protected override void ClearItems() { base.ClearItems(); owner.ShowItems(); }
    }

    public class Bar : FlowLayoutPanel
    {
        public SubItemsCollection Items { get; }

        public Bar()
        {
            Items = new SubItemsCollection(this);
            Height = 30;
        }

        /// <summary>
        /// An item's Text and Enabled are read only here, when Items changes, so setting them later
        /// leaves the shown buttons as they were, whereas DotNetBar's items update their display
        /// when these are set.
        /// </summary>
        internal void ShowItems()
        {
            Controls.Clear();
            foreach (BaseItem item in Items)
            {
                if (!item.Visible) continue;
                var button = new Button { Text = item.Text == "" ? item.Name : item.Text, Enabled = item.Enabled, AutoSize = true };
                if (item is ButtonItem b) button.Click += (s, e) => b.RaiseClick();
                Controls.Add(button);
            }
        }
    }
}
