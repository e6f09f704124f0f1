/*
 * Splits a reply string into the pieces found between a start and a stop character, and keeps them
 * for lookup by position, count or value. ParseString does the work; Responses, Count and Contains
 * only read what it stored.
 */
using System;
using System.Collections;

namespace SIS
{
	class Response
	{
		#region Fields
		private char _startCharacter;
		private char _stopCharacter;
		/// <summary>
		/// Items extracted by ParseString, in the order found; nothing here clears it, so each
		/// further ParseString call adds to the same list.
		/// </summary>
		private ArrayList responses;
		private string parsedString;


		#endregion

		#region Constructor
		public Response(char startCharacter, char stopCharacter)
		{
			if(startCharacter == 0)
			{
				throw new ArgumentNullException("startCharacter");
			}
			if(stopCharacter == 0)
			{
				throw new ArgumentNullException("stopCharacter");
			}
			this._startCharacter = startCharacter;
			this._stopCharacter = stopCharacter;
			responses = new ArrayList();
		}
		#endregion
		#region Properties
		public char StartCharacter
		{
			get
			{
				return _startCharacter;
			}
			set
			{
				_startCharacter = value;
			}
		}
		public char StopCharacter
		{
			get
			{
				return _stopCharacter;
			}
			set
			{
				_stopCharacter = value;
			}
		}	
		public string Responses(int index)
		{
			if(index > responses.Count)
			{
				throw new ArgumentOutOfRangeException("index");
			}
			return responses[index].ToString();
		}
		public string ParsedString
		{
			get
			{
				return parsedString;
			}
		}
		public int Count
		{
			get{return responses.Count;}
		}
		#endregion

		#region WCSResponse Methods
		public void ParseString(string response)
		{
			if(response == null)
			{
				throw new ArgumentNullException(response);
			}
			if(response.Length == 0)
			{
				throw new ArgumentException("Argument cannot be zero length", response);
			}

			parsedString = response;
			string responseItem = "";

			// IsCandidateChar is true while inside an item, and IsAllowedChar is its opposite, so
			// a start character opens an item only when none is open; one met inside an item
			// becomes part of its text.
			bool IsCandidateChar = false;
			bool IsAllowedChar = true;

			string currentChar = "";

			// With start '[' and stop ']', "x[ab]y[c" adds only "ab": characters outside an item
			// are skipped, and the unterminated "c" is never added.
			for(int i = 0; i < response.Length; i++)
			{
				currentChar = response.Substring(i, 1);

				if(Convert.ToChar(currentChar) == _startCharacter && IsAllowedChar != false)
				{
					IsCandidateChar = true;
					IsAllowedChar = !IsCandidateChar;
					responseItem = "";
				}
				else if(Convert.ToChar(currentChar) == _stopCharacter && IsCandidateChar != false)
				{
					IsAllowedChar = true;
					IsCandidateChar = !IsAllowedChar;
					responses.Add(responseItem);
				}
				else if(IsCandidateChar != false)
				{
					responseItem  = responseItem + currentChar;
				}
			}
		}

		#endregion

		#region Methods
		public bool Contains(object item)
		{
			return responses.Contains(item);
		}
		#endregion

	}
}
