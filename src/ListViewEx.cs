/*
 * Supplies an IComparer that orders ListView rows by the text of one column, for use as a ListView
 * sorter.
 */
using System.Collections;
using System.Windows.Forms;

namespace ServerWatcher
{
    public class ListViewEx
    {
        /// <summary>
        /// 按指定列的文本排序
        /// </summary>
        public class ListViewItemComparer : IComparer
        {
            private int column;

            public ListViewItemComparer(int column)
            {
                this.column = column;
            }

            public int Compare(object x, object y)
            {
                // string.Compare is culture-aware text order, so "10" sorts before "9".
                return string.Compare(((ListViewItem)x).SubItems[column].Text, ((ListViewItem)y).SubItems[column].Text);
            }
        }
    }
}
