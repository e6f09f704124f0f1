using System;
using System.Drawing;
using Symbol.MT2000.ScannerServices;
using Symbol.MT2000.UserInterface;

namespace SIS
{
	/// <summary>
	/// Chooses the beeps that BeepOptions plays for OK, error and tool error feedback.
	/// </summary>
	public class BeepOptionsScreen: ListScreen
	{
		// The beeps BeepOptions names, in the order the choosers cycle through them.
		private static readonly UIF_COMMAND[] beeps = new UIF_COMMAND[] {
			UIF_COMMAND.BEEP_ON_ENTER,
			UIF_COMMAND.BEEP_BAD_TONE,
			UIF_COMMAND.BEEP_ERROR,
			UIF_COMMAND.BEEP_FAST_WARBLE,
			UIF_COMMAND.BEEP_SLOW_WARBLE };

		// variables
		private UIF_COMMAND okBeep;
		private UIF_COMMAND errorBeep;
		private UIF_COMMAND toolErrorBeep;
		ScrollableListItems items;

		// controls
		private LineChooser okbeepChooser;
		private LineChooser errorbeepChooser;
		private LineChooser toolerrorbeepChooser;

		public BeepOptionsScreen( ListForm listForm ) : base( listForm )
		{
			// create controls
			okbeepChooser = new LineChooser();
			this.okbeepChooser.Name = "okbeepChooser";
			this.okbeepChooser.IncValue += new EventHandler(this.beepChooser_IncValue);
			this.okbeepChooser.DecValue += new EventHandler(this.beepChooser_DecValue);

			errorbeepChooser = new LineChooser();
			this.errorbeepChooser.Name = "errorbeepChooser";
			this.errorbeepChooser.IncValue += new EventHandler(this.beepChooser_IncValue);
			this.errorbeepChooser.DecValue += new EventHandler(this.beepChooser_DecValue);

			toolerrorbeepChooser = new LineChooser();
			this.toolerrorbeepChooser.Name = "toolerrorbeepChooser";
			this.toolerrorbeepChooser.IncValue += new EventHandler(this.beepChooser_IncValue);
			this.toolerrorbeepChooser.DecValue += new EventHandler(this.beepChooser_DecValue);
		}

		/// <summary>
		/// Steps one place through the beeps and wraps at both ends. A beep not in the list steps
		/// to the first one going up and to the last one going down.
		/// </summary>
		private UIF_COMMAND StepBeep( UIF_COMMAND beep, bool increment )
		{
			int index = Array.IndexOf(beeps, beep);
			if (increment)
			{
				return beeps[(index + 1) % beeps.Length];
			}
			if (index < 1)
			{
				return beeps[beeps.Length - 1];
			}
			return beeps[index - 1];
		}

		/// <summary>
		/// The three choosers share these handlers; the sender tells which working copy changes.
		/// </summary>
		private void beepChooser_IncValue(object sender, System.EventArgs e)
		{
			ChangeBeep((LineChooser)sender, true);
		}

		private void beepChooser_DecValue(object sender, System.EventArgs e)
		{
			ChangeBeep((LineChooser)sender, false);
		}

		/// <summary>
		/// Shows the new beep by name and plays it, so the user hears what is chosen.
		/// </summary>
		private void ChangeBeep( LineChooser chooser, bool increment )
		{
			UIF_COMMAND beep;
			if (chooser == okbeepChooser)
			{
				beep = okBeep = StepBeep(okBeep, increment);
			}
			else if (chooser == errorbeepChooser)
			{
				beep = errorBeep = StepBeep(errorBeep, increment);
			}
			else
			{
				beep = toolErrorBeep = StepBeep(toolErrorBeep, increment);
			}
			chooser.Text = beep.ToString();
			Utils.Beep(beep);
		}

		// ListScreen  overrides

		public override void Show()
		{
			// The working copies start from the saved beeps, so Cancel drops changes by never
			// writing them back.
			okBeep = BeepOptions.OKBeep;
			errorBeep = BeepOptions.ErrorBeep;
			toolErrorBeep = BeepOptions.ToolErrorBeep;

			RefreshScreen();
		}

		public override Symbol.MT2000.UserInterface.ListScreen RightSoftKeyPressed()
		{
			listForm.ShowSpinner = true;
			BeepOptions.OKBeep = okBeep;
			BeepOptions.ErrorBeep = errorBeep;
			BeepOptions.ToolErrorBeep = toolErrorBeep;

			// save beep options before closing
			if (BeepOptions.Changed)
			{
				if (!BeepOptions.Save())
				{
					listForm.ShowSpinner = false;
					Utils.MyMsgBox(listForm, Properties.Resources.strError, Properties.Resources.strErrorCouldntSaveOptions);
					// The new beeps are already in use; the screen stays so Done can try the save
					// again.
					return this;
				}
			}
			listForm.ShowSpinner = false;

			return null;
		}

		/// <summary>
		/// The list is always rebuilt from the current working values.
		/// </summary>
		public void RefreshScreen()
		{
			listForm.TitleText = Properties.Resources.strBeepOptions;
			listForm.LeftSoftKeyText = Properties.Resources.strCancel;
			listForm.RightSoftKeyText = Properties.Resources.strDone;

			items = new ScrollableListItems();

			// OK beep
			ScrollableListItem tmpItem = new ScrollableListItem( Properties.Resources.strOKBeep + "\t" + okBeep.ToString(), null, null, "okbeep" );
			tmpItem.EditControl = this.okbeepChooser;
			items.Add( tmpItem );

			// error beep
			tmpItem = new ScrollableListItem( Properties.Resources.strErrorBeep + "\t" + errorBeep.ToString(), null, null, "errorbeep" );
			tmpItem.EditControl = this.errorbeepChooser;
			items.Add( tmpItem );

			// tool error beep
			tmpItem = new ScrollableListItem( Properties.Resources.strToolErrorBeep + "\t" + toolErrorBeep.ToString(), null, null, "toolerrorbeep" );
			tmpItem.EditControl = this.toolerrorbeepChooser;
			items.Add( tmpItem );

			// Columns
			System.Drawing.Graphics tmpGraph = listForm.CreateGraphics();
			int name_width, desc_width;

			// The first column is as wide as the widest label, so the values line up in the second
			// column.
			name_width = (int) Math.Ceiling( tmpGraph.MeasureString( Properties.Resources.strOKBeep + "\t", listForm.List.Font ).Width );
			if (name_width < (int)Math.Ceiling( tmpGraph.MeasureString( Properties.Resources.strErrorBeep + "\t", listForm.List.Font ).Width) )
			{
				name_width = (int) Math.Ceiling( tmpGraph.MeasureString( Properties.Resources.strErrorBeep + "\t", listForm.List.Font ).Width );
			}
			if (name_width < (int)Math.Ceiling( tmpGraph.MeasureString( Properties.Resources.strToolErrorBeep + "\t", listForm.List.Font ).Width) )
			{
				name_width = (int) Math.Ceiling( tmpGraph.MeasureString( Properties.Resources.strToolErrorBeep + "\t", listForm.List.Font ).Width );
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
