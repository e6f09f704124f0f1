using System;
using System.Collections.Generic;
using Symbol.MT2000.Utils;
using Symbol.MT2000.UserInterface;
using System.Reflection;
using System.Drawing;
using System.IO;

namespace SIS
{
    /// <summary>
    /// Rows are built once in the constructor and reused on every Show, so the texts reflect the
    /// assembly as it was when the screen was created.
    /// </summary>
    public class About : Symbol.MT2000.UserInterface.AboutScreen
    {
        private Symbol.MT2000.UserInterface.ScrollableListItems items;
        private Symbol.MT2000.UserInterface.ScrollableListItem ProgName;
        private Symbol.MT2000.UserInterface.ScrollableListItem Version;
        private Symbol.MT2000.UserInterface.ScrollableListItem Copy;
        private Symbol.MT2000.UserInterface.ScrollableListItem Location;

        public About(Symbol.MT2000.UserInterface.ListForm listForm)
            : base(listForm)
        {
            int width;

            items = new Symbol.MT2000.UserInterface.ScrollableListItems();
            // The assembly must carry an AssemblyTitleAttribute; the lookup result is cast and
            // dereferenced directly.
            ProgName = new Symbol.MT2000.UserInterface.ScrollableListItem(((AssemblyTitleAttribute)Attribute.GetCustomAttribute(Assembly.GetExecutingAssembly(), typeof(AssemblyTitleAttribute), false)).Title, null, null, null);
            items.Add(ProgName);
            Version = new Symbol.MT2000.UserInterface.ScrollableListItem("Version " + Assembly.GetExecutingAssembly().GetName().Version.ToString(), null, null, null);
            items.Add(Version);
            Copy = new Symbol.MT2000.UserInterface.ScrollableListItem(((AssemblyCopyrightAttribute)Attribute.GetCustomAttribute(Assembly.GetExecutingAssembly(), typeof(AssemblyCopyrightAttribute), false)).Copyright, null, null, null);
            items.Add(Copy);
            Location = new Symbol.MT2000.UserInterface.ScrollableListItem(
                System.IO.Path.GetDirectoryName(new Uri(Assembly.GetExecutingAssembly().GetName().CodeBase).LocalPath), null, null, null);
            items.Add(Location);

            Graphics g = listForm.CreateGraphics();
            // The column width is the widest of the four texts, each measured in the list font and
            // rounded up; for measured widths 80.2, 95.6, 120.1 and 60.0 the result is 121.
            width = (int)Math.Ceiling(g.MeasureString(ProgName.Text, listForm.List.Font).Width);
            if (width < (int)Math.Ceiling(g.MeasureString(Version.Text, listForm.List.Font).Width))
                width = (int)Math.Ceiling(g.MeasureString(Version.Text, listForm.List.Font).Width);
            if (width < (int)Math.Ceiling(g.MeasureString(Copy.Text, listForm.List.Font).Width))
                width = (int)Math.Ceiling(g.MeasureString(Copy.Text, listForm.List.Font).Width);
            if (width < (int)Math.Ceiling(g.MeasureString(Location.Text, listForm.List.Font).Width))
                width = (int)Math.Ceiling(g.MeasureString(Location.Text, listForm.List.Font).Width);
            g.Dispose();

            // Padding of twice LineSpaceWidth is added on top of the widest text, so 121 becomes
            // 121 plus two LineSpaceWidth units.
            width += Config.LineSpaceWidth * 2;

            items.Columns = new Symbol.MT2000.UserInterface.ScrollableListColumns {
                    new Symbol.MT2000.UserInterface.ScrollableListColumn(null, width, StringAlignment.Near) };
        }

        public override void Show()
        {
            // The list form is shared between screens, so Show must install this screen's rows and
            // soft key texts each time it becomes active.
            listForm.List.Items = items;

            listForm.TitleText = Properties.Resources.strAboutScreenTitle;
            listForm.LeftSoftKeyText = Properties.Resources.strClose;
            listForm.RightSoftKeyText = "";
        }

        public override void Done()
        {
        }

        public override Symbol.MT2000.UserInterface.ListScreen LeftSoftKeyPressed()
        {
            // Returns null rather than a next screen.
            return null;
        }
        #region Handlers for events
        private delegate void ReadLabelEventDelegate(object sender, Symbol.MT2000.ScannerServices.ReadLabelEventArgs e);

        #endregion
    }
}
