/*
 * Treats the child controls of one parent Panel as a set of named pages of which at most one is
 * meant to be visible. Lookups walk _parent.Controls in collection order and compare Name with an
 * exact, case-sensitive match. Most methods wrap the walk in a catch-all that turns any exception
 * into a default result: false, null or no change. ChangePanelVisible and AddPage keep the
 * one-visible-page rule by hiding the other pages, and GetShownPage relies on it by returning only
 * the first visible child.
 */
using System;
using System.Collections.Generic;
using System.IO.Ports;
using System.Windows.Forms;


namespace FenlaVex
{
    /// <summary>
    /// パネルを管理するクラスです
    /// </summary>
    public class ManagePanel
    {

        // 親パネル
        private Panel _parent;

        // コンストラクタ
        public ManagePanel(Panel parent)
        {
            _parent = parent;
        }

        // パネル表示フラグを取得する
        public bool IsVisible(string panelName)
        {
            bool visible = false;

            try
            {
                for (int i = 0; i < _parent.Controls.Count; i++)
                {
                    // A child that is not a Panel gives null here and panel.Name throws; the catch
                    // ends the search, so a non-Panel child placed before the match makes this
                    // return false.
                    Panel panel = _parent.Controls[i] as Panel;
                    if (panel.Name.Equals(panelName))
                    {
                        visible = panel.Visible;
                        break;
                    }
                }
            }
            catch
            {
                // 例外発生時は先に進まない
            }

            return visible;
        }

        // 表示されているパネルが１つでもあるか？
        public bool IsExistVisiblePanel()
        {
            bool exist = false;

            try
            {
                for (int i = 0; i < _parent.Controls.Count; i++)
                {
                    Panel panel = _parent.Controls[i] as Panel;
                    // The same null case applies: a non-Panel child before any visible panel ends
                    // the walk and the result is false.
                    if(panel.Visible)
                    {
                        exist = true;
                        break;
                    }
                }
            }
            catch
            {
                // 例外発生時は先に進まない
            }

            return exist;
        }

        // 表示されているページを取得する。ただし１つのみ。
        public Panel GetShownPage()
        {
            Panel shownPage = null;

            try
            {
                for(int i=0; i < _parent.Controls.Count; i++)
                {
                    Panel panel = _parent.Controls[i] as Panel;
                    // Returns the first visible child in Controls order; if several are visible,
                    // only the earliest is returned.
                    if(panel.Visible)
                    {
                        shownPage = panel;
                        break;
                    }
                }
            }
            catch
            {
                // 例外発生時は先に進まない
            }

            return shownPage;
        }


        // パネル表示フラグを設定する
        public bool ChangePanelVisible(string panelName, bool v)
        {
            try
            {
                for (int i = 0; i < _parent.Controls.Count; i++)
                {
                    Panel panel = _parent.Controls[i] as Panel;
                    // Every non-matching panel is hidden, so v true leaves only the named panel
                    // shown and v false leaves all hidden; an unknown name also hides all and
                    // still returns true, and duplicate names all receive v.
                    if(panel.Name.Equals(panelName))
                    {
                        panel.Visible = v;
                    }
                    else
                    {
                        panel.Visible = false;
                    }
                }
                return true;
            }
            catch
            {
                // If a non-Panel child stops the loop partway, the panels before it have already
                // been changed when false is returned.
                return false;
            }
        }

        // パネルを追加
        public bool AddPage(Panel page, bool v)
        {
            try
            {
                // Hides the current page before adding, so a visible new page becomes the only one
                // shown; the old page is hidden even when v is false.
                Panel shownPage = GetShownPage();

                if (shownPage != null)
                {
                    shownPage.Visible = false;
                }

                page.Visible = v;

                _parent.Controls.Add(page);

                return true;
            }
            catch
            {
                return false;
            }
        }

        // コントロールを再帰的に探索。見つかったのはControl型で返す
        protected static Control FindControl(Control parentControl, string findName)
        {
            //子コントロールの数だけ繰り返す
            try
            {
                // Depth-first: a child's descendants are searched before the child's own name, so
                // a deeper control can win over an ancestor with the same name. An exception
                // inside a subtree makes that subtree report no match.
                foreach (Control ctrl in parentControl.Controls)
                {
                    //子コントロールにも子コントロールがあるか調べる
                    if (ctrl.HasChildren)
                    {
                        //子コントロールを調べる（再帰処理）
                        Control t = FindControl(ctrl, findName);
                        if (t != null)
                        {
                            return t;
                        }
                    }

                    if (ctrl.Name.Equals(findName))
                    {
                        return ctrl;
                    }
                }

                return null;
            }
            catch
            {
                return null;
            }
        }

        // パネルを削除
        public void RemovePage(string panelName)
        {
            Panel page = GetPage(panelName);

            if(page != null)
            {
                // Only the first panel with this name is removed; a later duplicate stays.
                _parent.Controls.Remove(page);
            }
        }

        // パネルを取得
        public Panel GetPage(string panelName)
        {
            Panel page = null;

            for(int i=0; i<_parent.Controls.Count; i++)
            {
                Panel panel = _parent.Controls[i] as Panel;
                // Unlike the other lookups, this checks for null, so non-Panel children are
                // skipped; with no try block, a null _parent throws to the caller.
                if (panel != null && panel.Name.Equals(panelName))
                {
                    page = panel;
                    break;
                }
            }

            return page;
        }

        // コントロールがあれば全削除。
        public void Clear()
        {
            try
            {
                // Any exception from clearing is swallowed, so the caller gets no sign that the
                // clear failed.
                _parent.Controls.Clear();
            }
            catch
            {

            }
        }
    }
}
