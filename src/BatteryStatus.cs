/*
 * Shows a read-only list of battery readings: charge level, charging state, capacity, voltage,
 * temperature and manufacture month. Show and the left soft key both call RefreshScreen with true.
 * That call reads BatteryState afresh, rebuilds the label/value rows, sizes the label column to
 * the widest label, and hands the list to the owning form with its title and soft key texts. The
 * right soft key returns null, and Done has nothing to release.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

using Symbol.MT2000.UserInterface;
using Symbol.MT2000.Utils;


namespace SIS
{
	/// <summary>
	/// Summary description for BatteryStatus.
	/// </summary>
	public class BatteryStatus: ListScreen
	{
		// screen stuff
		private ScrollableListItems items;
		/// <summary>
		/// Each of these holds the row built for one reading on the latest refresh, and each is
		/// reassigned every time RefreshScreen runs.
		/// </summary>
		private ScrollableListItem capacity;
		private ScrollableListItem charging;
		private ScrollableListItem level;
		private ScrollableListItem manufacturedate;
		private ScrollableListItem temperature;
		private ScrollableListItem voltage;

		/// <summary>
		/// Constructor
		/// </summary>
		public BatteryStatus( ListForm listForm ) : base( listForm )
		{
			// components
			this.items = new ScrollableListItems();
		}

		// ListScreen  overrides
		public override void Show()
		{
			RefreshScreen( true );
		}

		public override void Done()
		{
		}

		public override Symbol.MT2000.UserInterface.ListScreen LeftSoftKeyPressed()
		{
			// refresh
			RefreshScreen(true);
			// Returning this keeps the battery screen active after its readings are rebuilt.
			return this;
		}

		public override Symbol.MT2000.UserInterface.ListScreen RightSoftKeyPressed()
		{
			// exit
			return null;
		}

		// screen stuff
		public void RefreshScreen( bool clearlist )
		{
			// With false, the old list is kept and six new rows are appended to it, so every
			// caller here passes true to get a single set of rows.
			if (clearlist)
			{
				this.items.Clear();
				this.items = new ScrollableListItems();
			}

			// Each row is a resource label and a value joined by a tab, matching the two columns
			// set up below; each value is read from BatteryState at this moment.
			level = new ScrollableListItem(Properties.Resources.strCurrentLevel + "\t" + BatteryState.Level + "%", null, null, null);
			items.Add(level);	

			charging = new ScrollableListItem(Properties.Resources.strCharging + "\t" + (BatteryState.Charging?Properties.Resources.strYes:Properties.Resources.strNo), null, null, null);
			items.Add(charging);		

			capacity = new ScrollableListItem(Properties.Resources.strCapacity + "\t" + BatteryState.Capacity.ToString() + " mAh", null, null, null);
			items.Add(capacity);			

			voltage = new ScrollableListItem(Properties.Resources.strVoltage + "\t" + BatteryState.Voltage.ToString() + " V", null, null, null);
			items.Add(voltage);			

			temperature = new ScrollableListItem(Properties.Resources.strTemperature + "\t" + BatteryState.Temperature.ToString() + " °C", null, null, null);
			items.Add(temperature);			

			// "MMM yyyy" gives an abbreviated month name and a four-digit year in the current
			// culture.
			manufacturedate = new ScrollableListItem(Properties.Resources.strBuildDate + "\t" + BatteryState.ManufactureDate.ToString("MMM yyyy"), null, null, null);
			items.Add(manufacturedate);			

			// Columns
			System.Drawing.Graphics tmpGraph = listForm.CreateGraphics();
			int name_width, desc_width;

			// The label column is as wide as the widest of the six labels, measured in the list's
			// font and rounded up to whole pixels.
			name_width = (int) Math.Ceiling( tmpGraph.MeasureString( Properties.Resources.strCurrentLevel, listForm.List.Font ).Width );
			if (name_width < (int)Math.Ceiling( tmpGraph.MeasureString( Properties.Resources.strCharging, listForm.List.Font ).Width) )
			{
				name_width = (int) Math.Ceiling( tmpGraph.MeasureString( Properties.Resources.strCharging, listForm.List.Font ).Width );
			}

			if (name_width < (int)Math.Ceiling( tmpGraph.MeasureString( Properties.Resources.strCapacity, listForm.List.Font ).Width) )
			{
				name_width = (int) Math.Ceiling( tmpGraph.MeasureString( Properties.Resources.strCapacity, listForm.List.Font ).Width );
			}

			if (name_width < (int)Math.Ceiling( tmpGraph.MeasureString( Properties.Resources.strVoltage, listForm.List.Font ).Width) )
			{
				name_width = (int) Math.Ceiling( tmpGraph.MeasureString( Properties.Resources.strVoltage, listForm.List.Font ).Width );
			}

			if (name_width < (int)Math.Ceiling( tmpGraph.MeasureString( Properties.Resources.strTemperature, listForm.List.Font ).Width) )
			{
				name_width = (int) Math.Ceiling( tmpGraph.MeasureString( Properties.Resources.strTemperature, listForm.List.Font ).Width );
			}

			if (name_width < (int)Math.Ceiling( tmpGraph.MeasureString( Properties.Resources.strBuildDate, listForm.List.Font ).Width) )
			{
				name_width = (int) Math.Ceiling( tmpGraph.MeasureString( Properties.Resources.strBuildDate, listForm.List.Font ).Width );
			}
			// This Graphics object comes from CreateGraphics and is needed only for measuring, so
			// it is disposed as soon as the widths are known.
			tmpGraph.Dispose();

			name_width += (Config.LineSpaceWidth * 2);
			// Example: if the widest label measures 71.3 px it becomes 72; with a LineSpaceWidth
			// of 4 the label column is 80 px and the value column is 320 - 80 - 8 = 232 px.
			desc_width = 320 - name_width - (Config.LineSpaceWidth * 2); // width of screen minus column 1 minus white space

			ScrollableListColumns columns = new ScrollableListColumns();
			columns.Add( new ScrollableListColumn( null, name_width, StringAlignment.Near) );
			columns.Add( new ScrollableListColumn( null, desc_width, StringAlignment.Near) );
			items.Columns = columns;

			// The rows are handed to the list only after their columns are set, so the list
			// receives a complete layout.
			listForm.List.Items = items;

			this.listForm.TitleText = Properties.Resources.strBatteryStatus;
			this.listForm.LeftSoftKeyText = Properties.Resources.strRefresh;
			this.listForm.RightSoftKeyText = Properties.Resources.strClose;
		}
	}
}
