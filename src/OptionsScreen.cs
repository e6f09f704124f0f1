/*
 * Lets the user edit three settings, display language, scanner beep volume and space trimming, and
 * saves them when the right soft key is pressed. Show copies the current Options values into
 * working fields. RefreshScreen then builds one row per setting, each with a chooser as its edit
 * control, and the chooser events step the working fields through their choices. Volume changes
 * are previewed at once: each handler connects to scanner services, writes the new level, beeps,
 * restores the prior level and disconnects. Only the right soft key copies the working fields into
 * Options, switches the resource culture if needed, sets the beeper and saves.
 */
using System;
using System.Collections;
using System.Drawing;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using System.Threading;
using Symbol.MT2000.ScannerServices;
using Symbol.MT2000.UserInterface;

namespace SIS
{
	/// <summary>
	/// Summary description for OptionsScreen.
	/// </summary>
	public class OptionsScreen: ListScreen
	{
		// scanner services attribute holding the beeper volume
		private const ushort VoiceBeeperVol = (ushort)ScannerServicesAttributes.BEEP_VOLUME;

		// variables
		private string language;
		/// <summary>
		/// Choices for the language chooser: the current resource culture's two-letter name, each
		/// culture-named subfolder of the executable's folder, and "en", with no duplicates and
		/// sorted.
		/// </summary>
		private ArrayList cultureNames = new ArrayList();
		/// <summary>
		/// These working copies are loaded in Show and written to Options only in
		/// RightSoftKeyPressed.
		/// </summary>
		private BeeperVolumes beepVolume;
		private bool trimSpaces;
		private bool restartRequired;
		ScrollableListItems items;

		// controls
		private LineChooser languageChooser;
		private LineChooser beepvolumeChooser;
		private LineChooser trimspacesChooser;
		private LineTextBox textBox;

		public OptionsScreen( ListForm listForm ) : base( listForm )
		{
			// create controls
			languageChooser = new LineChooser();
			this.languageChooser.Name = "languageChooser";
			this.languageChooser.IncValue += new EventHandler(this.languageChooser_IncValue);
			this.languageChooser.DecValue += new EventHandler(this.languageChooser_DecValue);
			
			beepvolumeChooser = new LineChooser();
			this.beepvolumeChooser.Name = "beepvolumeChooser";
			this.beepvolumeChooser.IncValue += new EventHandler(this.beepvolumeChooser_IncValue);
			this.beepvolumeChooser.DecValue += new EventHandler(this.beepvolumeChooser_DecValue);

			trimspacesChooser = new LineChooser();
			this.trimspacesChooser.Name = "trimspacesChooser";
			// Both directions just flip the flag, since trimming has only two values.
			this.trimspacesChooser.IncValue += new EventHandler(this.trimspacesChooser_IncDecValue);
			this.trimspacesChooser.DecValue += new EventHandler(this.trimspacesChooser_IncDecValue);

			textBox = new LineTextBox();
			this.textBox.Name = "textBox";

			// build list of cultures
			cultureNames.Add(Properties.Resources.Culture.TwoLetterISOLanguageName);
			// Each subfolder of the executable's folder whose name is a culture becomes a language
			// choice; other folders are skipped, since Done could not apply them.
			DirectoryInfo di = new DirectoryInfo(Path.GetDirectoryName(new Uri(System.Reflection.Assembly.GetExecutingAssembly().GetName().CodeBase).LocalPath));
			DirectoryInfo[] dirs = di.GetDirectories();
			foreach (DirectoryInfo d in dirs)
			{
				// The CultureInfo built here serves only as a test and is discarded.
				try { new System.Globalization.CultureInfo(d.Name); }
				catch (ArgumentException) { continue; }
				if (cultureNames.IndexOf(d.Name) == -1)
				{
					cultureNames.Add( d.Name );
				}
			}

			// "en" is offered even when no matching subfolder exists.
			if (cultureNames.IndexOf("en") == -1)
			{
				cultureNames.Add("en");
			}

			// Sorting fixes the order in which the language chooser cycles.
			cultureNames.Sort();
		}

		private void trimspacesChooser_IncDecValue(object sender, System.EventArgs e)
		{
			this.trimSpaces = !this.trimSpaces;
			this.trimspacesChooser.Text = GetTrimSpacesValue(trimSpaces);
		}

		private void beepvolumeChooser_DecValue(object sender, System.EventArgs e)
		{
			// load current value
			if (! Program.scannerServicesClient.Connect(false))
			{
				Utils.MyMsgBox(listForm,Properties.Resources.strError,Properties.Resources.strErrorCantStartScannerServices);
				return ;
			}
			// If the read fails the error is shown and the preview still runs; the saved volume
			// is then the one written back.
			byte originalVolume;
			if (Program.scannerServicesClient.GetAttributeByte(VoiceBeeperVol, out originalVolume) != Symbol.MT2000.ScannerServices.RESULTCODE.SS_SUCCESS)
			{
				Utils.MyMsgBox(listForm,Properties.Resources.strError,Properties.Resources.strErrorUnableToRetrieveVolumeSetting);
				originalVolume = (byte)Options.BeepVolume;
			}

			// Decrement steps HIGH to MEDIUM to LOW and wraps LOW back to HIGH; any other value
			// becomes LOW.
			switch (beepVolume)
			{
				case BeeperVolumes.HIGH:
					beepVolume = BeeperVolumes.MEDIUM;
					break;
				case BeeperVolumes.LOW:
					beepVolume = BeeperVolumes.HIGH;
					break;
				case BeeperVolumes.MEDIUM:
				default:
					beepVolume = BeeperVolumes.LOW;
					break;
			}

			((LineChooser)sender).Text = GetBeepVolumeValue(beepVolume);

			// set current value
			if (Program.scannerServicesClient.SetAttributeByte(VoiceBeeperVol, (byte)beepVolume) == Symbol.MT2000.ScannerServices.RESULTCODE.SS_SUCCESS)
			{
				// play current volume
				byte tmpByte = 0;

				// Polls until a read fails or the beeper reports the level just written, so the
				// test beep plays at the new volume.
				do
				{
				}while(Program.scannerServicesClient.GetAttributeByte(VoiceBeeperVol, out tmpByte) == RESULTCODE.SS_SUCCESS && tmpByte != (byte)beepVolume);

				Utils.Beep(BeepOptions.OKBeep);
				// The half-second pause lets the beep sound before the prior level is written
				// back.
				Thread.Sleep(500);
				
				// restore original value
				Program.scannerServicesClient.SetAttributeByte(VoiceBeeperVol, originalVolume);
			}
			else
			{
				Utils.MyMsgBox(listForm,Properties.Resources.strError,Properties.Resources.strErrorUnableToSetVolume);
			}

			// Reached on both the success and failure paths of the write, after a successful
			// Connect.
			Program.scannerServicesClient.Disconnect();
		}

		private void beepvolumeChooser_IncValue(object sender, System.EventArgs e)
		{
			// load current value
			if (! Program.scannerServicesClient.Connect(false))
			{
				Utils.MyMsgBox(listForm,Properties.Resources.strError,Properties.Resources.strErrorCantStartScannerServices);
				return ;
			}
			byte originalVolume;
			if (Program.scannerServicesClient.GetAttributeByte(VoiceBeeperVol, out originalVolume) != Symbol.MT2000.ScannerServices.RESULTCODE.SS_SUCCESS)
			{
				Utils.MyMsgBox(listForm,Properties.Resources.strError,Properties.Resources.strErrorUnableToRetrieveVolumeSetting);
				originalVolume = (byte)Options.BeepVolume;
			}

			// Increment steps LOW to MEDIUM to HIGH and wraps HIGH back to LOW; any other value
			// becomes HIGH.
			switch (beepVolume)
			{
				case BeeperVolumes.HIGH:
					beepVolume = BeeperVolumes.LOW;
					break;
				case BeeperVolumes.LOW:
					beepVolume = BeeperVolumes.MEDIUM;
					break;
				case BeeperVolumes.MEDIUM: 
				default:
					beepVolume = BeeperVolumes.HIGH;
					break;
			}

			((LineChooser)sender).Text = GetBeepVolumeValue(beepVolume);

			// set current value
			if (Program.scannerServicesClient.SetAttributeByte(VoiceBeeperVol, (byte)beepVolume) == Symbol.MT2000.ScannerServices.RESULTCODE.SS_SUCCESS)
			{
				// play current volume
				byte tmpByte = 0;

				do
				{
				}while(Program.scannerServicesClient.GetAttributeByte(VoiceBeeperVol, out tmpByte) == RESULTCODE.SS_SUCCESS && tmpByte != (byte)beepVolume);
				
				Utils.Beep(BeepOptions.OKBeep);
				Thread.Sleep(500);
				
				// restore original value
				Program.scannerServicesClient.SetAttributeByte(VoiceBeeperVol, originalVolume);
			}
			else
			{
				Utils.MyMsgBox(listForm,Properties.Resources.strError,Properties.Resources.strErrorUnableToSetVolume);
			}

			Program.scannerServicesClient.Disconnect();
		}

		private void languageChooser_DecValue(object sender, System.EventArgs e)
		{
			int index = cultureNames.IndexOf(language);
			// An index below 1 covers both the first entry and a language missing from the list,
			// and wraps to the last entry; with choices de, en, fr, stepping down from de gives
			// fr.
			if (index < 1)
			{
				language = cultureNames[cultureNames.Count - 1].ToString();
			}
			else
			{
				language = cultureNames[index - 1].ToString();
			}
			this.languageChooser.Text = language;
		}

		private void languageChooser_IncValue(object sender, System.EventArgs e)
		{
			int index = cultureNames.IndexOf(language);
			// A missing language gives index -1, so index + 1 picks the first entry; from the last
			// entry, fr in de, en, fr, the choice wraps to de.
			if (index == cultureNames.Count - 1)
			{
				language = cultureNames[0].ToString();
			}
			else
			{
				language = cultureNames[index + 1].ToString();
			}
			this.languageChooser.Text = language;
		}

		// ListScreen  overrides

		public override void Show()
		{
			// Reloading from Options here discards any chooser changes that were not saved.
			language = Options.Language;
			beepVolume = Options.BeepVolume;
			trimSpaces = Options.TrimSpaces;				

			RefreshScreen( true );
		}

		public override Symbol.MT2000.UserInterface.ListScreen RightSoftKeyPressed()
		{
			// Scanner services must be connected before the beeper volume is written below; if
			// Connect fails, the screen returns null without touching Options.
			if (! Program.scannerServicesClient.Connect(false))
			{
				Utils.MyMsgBox(listForm,Properties.Resources.strError,Properties.Resources.strErrorCantStartScannerServices);
				return null;
			}

			listForm.ShowSpinner = true;
			// The working values go into Options before the Changed check below.
			Options.Language = language;
			Options.BeepVolume = beepVolume;
			Options.TrimSpaces = trimSpaces;

			// Comparing culture names skips resetting the resources when the chosen language is
			// already active; otherwise the screen is rebuilt so its labels use the new language.
			if (new System.Globalization.CultureInfo(language).Name != Properties.Resources.Culture.Name)
			{
				Properties.Resources.Culture = new System.Globalization.CultureInfo( language );
				RefreshScreen( true );
			}
				
			// save options before closing
			if (Options.Changed)
			{
				// set beep volume
				if (Program.scannerServicesClient.SetAttributeByte(VoiceBeeperVol, (byte)beepVolume) != Symbol.MT2000.ScannerServices.RESULTCODE.SS_SUCCESS)
				{
					Utils.MyMsgBox(listForm,Properties.Resources.strError,Properties.Resources.strErrorUnableToSetVolume);
				}

				// A failed save shows an error and returns this, keeping the options screen open.
				if (Options.Save()) 
				{
					listForm.ShowSpinner = false;
				} 
				else
				{
					listForm.ShowSpinner = false;
					Utils.MyMsgBox(listForm,Properties.Resources.strError, Properties.Resources.strErrorCouldntSaveOptions);
					return this;
				}
			}
			else
			{
				listForm.ShowSpinner = false;
			}
				
			Program.scannerServicesClient.Disconnect();

			// Null is returned after a successful save or when nothing changed.
			return null;
		}
		public string GetTrimSpacesValue( bool trimSpaces )
		{
			if (trimSpaces)
			{
				return Properties.Resources.strYes;
			}
			else
			{
				return Properties.Resources.strNo;
			}
		}

		/// <summary>
		/// Any value other than HIGH or LOW, MEDIUM included, is shown as medium.
		/// </summary>
		public string GetBeepVolumeValue(BeeperVolumes beepVolume)
		{
			switch (beepVolume)
			{
				case BeeperVolumes.HIGH:
					return Properties.Resources.strHigh;
				case BeeperVolumes.LOW:
					return Properties.Resources.strLow;
				default:
					return Properties.Resources.strMedium;
			}
		}

		public void RefreshScreen( bool clearlist )
		{
			listForm.TitleText = Properties.Resources.strOptions;
			listForm.LeftSoftKeyText = Properties.Resources.strCancel;
			listForm.RightSoftKeyText = Properties.Resources.strDone;

			// A fresh item list is built on every call; the clearlist argument is not read.
			items = new ScrollableListItems();

			// language
			ScrollableListItem tmpItem = new ScrollableListItem( Properties.Resources.strLanguage + "\t" + language, null, null, "language" );
			// These are the same chooser instances whose events were wired in the constructor, so
			// edits on this row reach the handlers above.
			tmpItem.EditControl = this.languageChooser;
			items.Add( tmpItem );
			
			// beep volume
			tmpItem = new ScrollableListItem(Properties.Resources.strBeepVolume + "\t" + GetBeepVolumeValue( beepVolume ), null, null, "volume");
			tmpItem.EditControl = this.beepvolumeChooser;
			items.Add(tmpItem);
			
			// trim spaces
			tmpItem = new ScrollableListItem(Properties.Resources.strTrimSpaces + "\t" + GetTrimSpacesValue( trimSpaces ), null, null, "trim");
			tmpItem.EditControl = this.trimspacesChooser;
			items.Add(tmpItem);

			// Columns
			System.Drawing.Graphics tmpGraph = listForm.CreateGraphics();
			int name_width, desc_width;

			// Unlike the battery screen, each label is measured with its trailing tab appended.
			name_width = (int) Math.Ceiling( tmpGraph.MeasureString( Properties.Resources.strLanguage + "\t", listForm.List.Font ).Width );
			if (name_width < (int)Math.Ceiling( tmpGraph.MeasureString( Properties.Resources.strBeepVolume + "\t", listForm.List.Font ).Width) )
			{
				name_width = (int) Math.Ceiling( tmpGraph.MeasureString( Properties.Resources.strBeepVolume + "\t", listForm.List.Font ).Width );
			}
			if (name_width < (int)Math.Ceiling( tmpGraph.MeasureString( Properties.Resources.strTrimSpaces + "\t", listForm.List.Font ).Width) )
			{
				name_width = (int) Math.Ceiling( tmpGraph.MeasureString( Properties.Resources.strTrimSpaces + "\t", listForm.List.Font ).Width );
			}
			
			tmpGraph.Dispose();
			name_width += (Config.LineSpaceWidth * 2);
			// The value column gets what remains of the 320-pixel width after the label column and
			// padding.
			desc_width = 320 - name_width - (Config.LineSpaceWidth * 2); // width of screen minus column 1 minus white space

			ScrollableListColumns columns = new ScrollableListColumns();
			columns.Add( new ScrollableListColumn( null, name_width, StringAlignment.Near) );
			columns.Add( new ScrollableListColumn( null, desc_width, StringAlignment.Near) );
			items.Columns = columns;
			
			listForm.List.Items = items;
		}
	}
}
