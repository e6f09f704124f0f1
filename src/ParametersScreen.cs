using System;
using System.Drawing;
using Symbol.MT2000.UserInterface;

namespace SIS
{
	/// <summary>
	/// Edits the link timing and the debug flag held by Parameters.
	/// </summary>
	public class ParametersScreen: ListScreen
	{
		// variables
		private bool debug;
		ScrollableListItems items;
		private ScrollableListItem readTimeoutItem;
		private ScrollableListItem writeTimeoutItem;
		private ScrollableListItem sleepTimeItem;

		// controls
		private LineTextBox readTimeoutTextBox;
		private LineTextBox writeTimeoutTextBox;
		private LineTextBox sleepTimeTextBox;
		private LineChooser debugChooser;

		// validators
		private UnsignedIntegerValidator timeoutValidator;
		private UnsignedIntegerValidator sleepTimeValidator;

		public ParametersScreen( ListForm listForm ) : base( listForm )
		{
			// create controls
			readTimeoutTextBox = new LineTextBox();
			this.readTimeoutTextBox.Name = "readTimeoutTextBox";

			writeTimeoutTextBox = new LineTextBox();
			this.writeTimeoutTextBox.Name = "writeTimeoutTextBox";

			sleepTimeTextBox = new LineTextBox();
			this.sleepTimeTextBox.Name = "sleepTimeTextBox";

			debugChooser = new LineChooser();
			this.debugChooser.Name = "debugChooser";
			this.debugChooser.IncValue += new EventHandler(this.debugChooser_IncDecValue);
			this.debugChooser.DecValue += new EventHandler(this.debugChooser_IncDecValue);

			// A timeout of 0 would give up on the host at once, so timeouts start at 1; the delay
			// may be 0. Both stop at one minute.
			timeoutValidator = new UnsignedIntegerValidator(1, 60000, Properties.Resources.strEnterValidNumberError);
			sleepTimeValidator = new UnsignedIntegerValidator(0, 60000, Properties.Resources.strEnterValidDelay);
		}

		/// <summary>
		/// Increment and decrement both flip the flag, because an on/off choice has only two values.
		/// </summary>
		private void debugChooser_IncDecValue(object sender, System.EventArgs e)
		{
			this.debug = !this.debug;
			this.debugChooser.Text = GetDebugValue(debug);
		}

		// ListScreen  overrides

		public override void Show()
		{
			// The working copies start from the current parameters, so Cancel drops changes by
			// never writing them back.
			readTimeoutTextBox.Text = Parameters.ReadTimeout.ToString();
			writeTimeoutTextBox.Text = Parameters.WriteTimeout.ToString();
			sleepTimeTextBox.Text = Parameters.SleepTime.ToString();
			debug = Parameters.Debug;

			RefreshScreen();
		}

		public override Symbol.MT2000.UserInterface.ListScreen RightSoftKeyPressed()
		{
			// Each number is checked before any is taken, so a bad entry leaves Parameters
			// untouched and selects its row for correction.
			if (!timeoutValidator.Validate(readTimeoutTextBox.Text.Trim()))
			{
				Utils.MyMsgBox(listForm, Properties.Resources.strError, Properties.Resources.strEnterValidNumberError);
				listForm.List.SelectedItem = readTimeoutItem;
				return this;
			}
			if (!timeoutValidator.Validate(writeTimeoutTextBox.Text.Trim()))
			{
				Utils.MyMsgBox(listForm, Properties.Resources.strError, Properties.Resources.strEnterValidNumberError);
				listForm.List.SelectedItem = writeTimeoutItem;
				return this;
			}
			if (!sleepTimeValidator.Validate(sleepTimeTextBox.Text.Trim()))
			{
				Utils.MyMsgBox(listForm, Properties.Resources.strError, Properties.Resources.strEnterValidDelay);
				listForm.List.SelectedItem = sleepTimeItem;
				return this;
			}

			listForm.ShowSpinner = true;
			Parameters.ReadTimeout = Convert.ToUInt32(readTimeoutTextBox.Text.Trim());
			Parameters.WriteTimeout = Convert.ToUInt32(writeTimeoutTextBox.Text.Trim());
			Parameters.SleepTime = Convert.ToInt32(sleepTimeTextBox.Text.Trim());
			Parameters.Debug = debug;

			// save parameters before closing
			if (Parameters.Changed)
			{
				if (!Parameters.Save())
				{
					listForm.ShowSpinner = false;
					Utils.MyMsgBox(listForm, Properties.Resources.strError, Properties.Resources.strErrorCouldntSaveParameters);
					// The new values are already in use; the screen stays so Done can try the
					// save again.
					return this;
				}
			}
			listForm.ShowSpinner = false;

			return null;
		}

		public string GetDebugValue( bool debug )
		{
			if (debug)
			{
				return Properties.Resources.strOn;
			}
			else
			{
				return Properties.Resources.strOff;
			}
		}

		/// <summary>
		/// The list is always rebuilt from the current working values.
		/// </summary>
		public void RefreshScreen()
		{
			listForm.TitleText = Properties.Resources.strParameters;
			listForm.LeftSoftKeyText = Properties.Resources.strCancel;
			listForm.RightSoftKeyText = Properties.Resources.strDone;

			items = new ScrollableListItems();

			// The three numbers are in milliseconds, which their labels say.
			string readTimeoutLabel = Properties.Resources.strReadTimeout + " (" + Properties.Resources.strMilliseconds + ")";
			string writeTimeoutLabel = Properties.Resources.strWriteTimeout + " (" + Properties.Resources.strMilliseconds + ")";
			string sleepTimeLabel = Properties.Resources.strTransmissionDelay + " (" + Properties.Resources.strMilliseconds + ")";

			// read timeout
			readTimeoutItem = new ScrollableListItem( readTimeoutLabel + "\t" + readTimeoutTextBox.Text, null, null, "readtimeout" );
			readTimeoutItem.EditControl = this.readTimeoutTextBox;
			readTimeoutItem.Validator = timeoutValidator;
			items.Add( readTimeoutItem );

			// write timeout
			writeTimeoutItem = new ScrollableListItem( writeTimeoutLabel + "\t" + writeTimeoutTextBox.Text, null, null, "writetimeout" );
			writeTimeoutItem.EditControl = this.writeTimeoutTextBox;
			writeTimeoutItem.Validator = timeoutValidator;
			items.Add( writeTimeoutItem );

			// transmission delay
			sleepTimeItem = new ScrollableListItem( sleepTimeLabel + "\t" + sleepTimeTextBox.Text, null, null, "sleeptime" );
			sleepTimeItem.EditControl = this.sleepTimeTextBox;
			sleepTimeItem.Validator = sleepTimeValidator;
			items.Add( sleepTimeItem );

			// debug
			ScrollableListItem tmpItem = new ScrollableListItem( Properties.Resources.strDebug + "\t" + GetDebugValue( debug ), null, null, "debug" );
			tmpItem.EditControl = this.debugChooser;
			items.Add( tmpItem );

			// Columns
			System.Drawing.Graphics tmpGraph = listForm.CreateGraphics();
			int name_width, desc_width;

			// The first column is as wide as the widest label, so the values line up in the second
			// column.
			name_width = (int) Math.Ceiling( tmpGraph.MeasureString( readTimeoutLabel + "\t", listForm.List.Font ).Width );
			if (name_width < (int)Math.Ceiling( tmpGraph.MeasureString( writeTimeoutLabel + "\t", listForm.List.Font ).Width) )
			{
				name_width = (int) Math.Ceiling( tmpGraph.MeasureString( writeTimeoutLabel + "\t", listForm.List.Font ).Width );
			}
			if (name_width < (int)Math.Ceiling( tmpGraph.MeasureString( sleepTimeLabel + "\t", listForm.List.Font ).Width) )
			{
				name_width = (int) Math.Ceiling( tmpGraph.MeasureString( sleepTimeLabel + "\t", listForm.List.Font ).Width );
			}
			if (name_width < (int)Math.Ceiling( tmpGraph.MeasureString( Properties.Resources.strDebug + "\t", listForm.List.Font ).Width) )
			{
				name_width = (int) Math.Ceiling( tmpGraph.MeasureString( Properties.Resources.strDebug + "\t", listForm.List.Font ).Width );
			}

			tmpGraph.Dispose();
			name_width += (Config.LineSpaceWidth * 2);
			desc_width = 320 - name_width - (Config.LineSpaceWidth * 2); // width of screen minus column 1 minus white space

			ScrollableListColumns columns = new ScrollableListColumns();
			columns.Add( new ScrollableListColumn( null, name_width, StringAlignment.Near) );
			columns.Add( new ScrollableListColumn( null, desc_width, StringAlignment.Near) );
			items.Columns = columns;

			listForm.List.Items = items;
		}
	}
}
