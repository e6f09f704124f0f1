/*
 * Validates text as a non-negative decimal. Blank input passes; a minus sign, any character other
 * than a digit or '.', or a second '.' is rejected. The parsed number must also not exceed the
 * base class's maxLength, which serves here as an upper bound. Each rejection shows errorMessage
 * and leaves ok false, and ok becomes true only on success.
 */
using System;
using Symbol.MT2000.UserInterface;

namespace SIS
{
	public class UnsignedDecimalValidator : InputValidator
	{		
		private string _value;
		private bool decimalFound = false;
		private string validChars = "0123456789.";
		
		public UnsignedDecimalValidator(int MaxLength, string Error) : base(MaxLength, Error) { }

		public override bool  Validate(string Value)
		{
			// allow blanks
			if (Value == null || Value.Length == 0)
			{
				return true;
			}

			// disallow negative sign
			if (Value.IndexOf("-") > -1)
			{
				Utils.MyMsgBox(null,Properties.Resources.strError,errorMessage);
				return false;
			}

			decimalFound = false;
			
			try
			{
				ok = false;

				for (int i = 0; i < Value.Length; i++)
				{
					if (validChars.IndexOf(Value.Substring(i, 1)) == -1)
					{
						Utils.MyMsgBox(null,Properties.Resources.strError,errorMessage);
						return false;
					}
				}

				// check multiple decimals
				int pos = - 1;
				
				// Each pass finds the next '.'; for "1.2.3" the first is at index 1 and sets
				// decimalFound, and the second, at index 3, is rejected.
				do
				{
					pos = Value.IndexOf(".",pos + 1);
					if (decimalFound && pos > -1)
					{
						Utils.MyMsgBox(null,Properties.Resources.strError,errorMessage);
						return false;
					}
					else
					{
						if (pos > -1)
						{
							decimalFound = true;
						}
					}
					if (pos == -1)
					{
						break;
					}
				}while(pos < Value.Length);


				// do a final conversion if everything up to here is ok
				if (Convert.ToDecimal(Value) > Convert.ToDecimal(maxLength))
				{
					// Reached when the number is above maxLength, for example "12.5" against a
					// maxLength of 10.
					Utils.MyMsgBox(null,Properties.Resources.strError,errorMessage);
					return false;
				}
			}
			catch (Exception)
			{
				// Any conversion that throws ends here with the same message.
				Utils.MyMsgBox(null,Properties.Resources.strError,errorMessage);
				return false;
			}
			
			ok = true;
			return true;
		}
		
		
		//Property used to get/set the text
		public string Value
		{
			// Value is separate storage that Validate never reads or sets.
			get
			{
				return _value;
			}
			set
			{
				_value = value;
			}
		}
	}
}
