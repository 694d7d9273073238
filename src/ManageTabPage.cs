/*
 * Lets TabControl pages be hidden and shown again by keeping every page, with a wanted-visibility
 * flag, in _tabPageInfos, while the TabControl holds only the pages currently displayed. The list
 * is the source of truth and defines tab order. ChangeTabPageVisible updates one flag, then
 * ChangeAllTabPageVisible clears the TabControl and re-adds the flagged pages in list order.
 * AddPage and RemovePage change both the list and the TabControl so they stay in step; a page
 * added directly to the TabControl is dropped by the next rebuild.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO.Ports;
using System.Windows.Forms;

namespace FenlaVex
{
    /// <summary>
    /// TabPageを管理するクラスです
    /// </summary>
    public class ManageTabPage
    {
        // TabPageInfo配列
        private List<TabPageInfo> _tabPageInfos;

        // 管理対象のTabControl
        private TabControl _tabControl;

        // TabPageInfo配列を取得する
        public List<TabPageInfo> TabPageInfos
        {
            // Returns the live list; flag changes made through it take effect only at the next
            // rebuild.
            get { return _tabPageInfos; }
        }

        // コンストラクタ
        public ManageTabPage(TabControl crl)
        {
            _tabControl = crl;

            _tabPageInfos = new List<TabPageInfo>();

            // Pages already in the TabControl at construction are recorded in their current order,
            // all marked visible.
            for (int i = 0; i < _tabControl.TabPages.Count; i++)
            {
                _tabPageInfos.Add(new TabPageInfo(_tabControl.TabPages[i], true));
            }
        }

        // Name属性からTabPageのインデックスを取得する
        private int GetPageIndex(string tabName)
        {
            int returnIndex = -1;

            for (int i = 0; i < _tabPageInfos.Count; i++)
            {
                // Exact, case-sensitive match on the page Name; the first match wins and -1 means
                // not found.
                if (_tabPageInfos[i].TabPage.Name.Equals(tabName))
                {
                    returnIndex = i;
                    break;
                }
            }
            return returnIndex;
        }

        // TabPageのVisible設定を変更する
        public bool ChangeTabPageVisible(string tabName, bool visible)
        {
            try
            {
                int index = GetPageIndex(tabName);

                // Only the upper bound is checked; an unknown name gives -1, the indexer below
                // throws, and the catch returns false.
                if (index < _tabPageInfos.Count)
                {
                    // 現状と同じなら何もしない
                    if (_tabPageInfos[index].Visible == visible)
                    {
                        return true;
                    }

                    // After the flag changes, the whole TabControl is rebuilt rather than one page
                    // being inserted, which keeps shown tabs in list order.
                    _tabPageInfos[index].Visible = visible;

                    // TabPageCollectionに変更を反映する
                    ChangeAllTabPageVisible(true);

                    return true;
                }
                else
                {
                    return false;
                }
            }
            catch
            {
                return false;
            }
        }

        // TabPageのVisible設定を変更する
        public bool ChangeAllTabPageVisible(bool visible)
        {
            try
            {
                // With visible false, every tab is removed but the flags are untouched, so a later
                // call with true restores the same set; SuspendLayout batches the re-adds into one
                // layout pass.
                this._tabControl.SuspendLayout();
                this._tabControl.TabPages.Clear();

                foreach (TabPageInfo tpi in _tabPageInfos)
                {
                    if (visible && tpi.Visible)
                    {
                        this._tabControl.TabPages.Add(tpi.TabPage);
                    }
                }
                this._tabControl.ResumeLayout();
                return true;
            }
            catch
            {
                return false;
            }
        }

        // 新規ページを追加する。
        public bool AddPage(TabPage page, bool visible)
        {
            try
            {
                // Appended at the end of both the list and the TabControl, so the current tab
                // order matches the order a rebuild would produce.
                _tabPageInfos.Add(new TabPageInfo(page, visible));
                if (visible)
                {
                    _tabControl.TabPages.Add(page);
                }
                return true;
            }
            catch
            {
                return false;
            }
        }

        // 既存ページを削除する
        public bool RemovePage(string tabName)
        {
            try
            {
                int index = GetPageIndex(tabName);

                // An unknown name removes nothing and still returns true.
                if (0 <= index && index < _tabPageInfos.Count)
                {
                    // 完全削除
                    _tabControl.TabPages.Remove(_tabPageInfos[index].TabPage);

                    // 削除
                    _tabPageInfos.RemoveAt(index);
                }

                return true;
            }
            catch
            {
                return false;
            }
        }

        // ページを全削除する
        public void Clear()
        {
            // Both collections are cleared, so hidden pages are forgotten too and cannot be shown
            // again through this class.
            _tabControl.TabPages.Clear();
            _tabPageInfos.Clear();
        }

        // 内部クラス
        public class TabPageInfo
        {
            /// <summary>
            /// Visible is the wanted state; it can be true while the page is absent from the
            /// TabControl, for example after ChangeAllTabPageVisible(false).
            /// </summary>
            public TabPage TabPage;
            public bool Visible;

            public TabPageInfo(TabPage page, bool v)
            {
                TabPage = page;
                Visible = v;
            }
        }
    }
}
