/*
 * Checks one string against a parsed character-check definition. It applies a length rule and a
 * list of allowed or forbidden values when the definition contains them. check collects the codes
 * returned by checkRange and checkContents. Each method wraps its work in FormeGovLogger start and
 * end messages.
 */
namespace zentaLio.application.windsys.common
{
	using System;
	using System.Collections;
	internal class CharCheck
	{
		private const string UNEQUAL_RANGE = "0300";
		private const string OVER_RANGE = "0301";
		private const string DISAPPROVE_CONTENTS = "0303";
		private readonly CharDefinition definition;
		public CharCheck(Hashtable definition)
		{
			this.definition = new CharDefinition(definition);
		}
		public virtual string[] check(string target)
		{
			FormeGovLogger.writeStartMessage(GetType().Name, System.Reflection.MethodBase.GetCurrentMethod().Name);
			string[] result;
			try
			{
				ArrayList list = new ArrayList();
				if (this.definition.hasRange())
				{
					string text = this.checkRange(target);
					if (text != null)
					{
						list.Add(text);
					}
				}
				if (this.definition.hasContents())
				{
					string text2 = this.checkContents(target);
					if (text2 != null)
					{
						list.Add(text2);
					}
				}
				// When both checks pass the result is null, not an empty array; otherwise it holds
				// one or two codes, range first.
				string[] array = null;
				if (list.Count != 0)
				{
					array = new string[list.Count];
					list.CopyTo(array, 0);
				}
				result = array;
			}
			finally
			{
				FormeGovLogger.writeEndMessage(GetType().Name, System.Reflection.MethodBase.GetCurrentMethod().Name);
			}
			return result;
		}
		private string checkRange(string value)
		{
			FormeGovLogger.writeStartMessage(GetType().Name, System.Reflection.MethodBase.GetCurrentMethod().Name);
			string result;
			try
			{
				string text = null;
				int num = this.definition.getRangeNumber();
				int num2 = 0;
				// A null value counts as length 0 for the range rule.
				if (value != null)
				{
					num2 = value.Length;
				}
				// Example with number 5: "equal" needs exactly 5 characters and gives "0300"
				// otherwise, while "within" accepts lengths 0 to 5 and gives "0301" for 6.
				if (this.definition.isRangeTypeEqual())
				{
					if (num2 != num)
					{
						text = "0300";
					}
				}
				else if (num2 > num)
				{
					text = "0301";
				}
				result = text;
			}
			finally
			{
				FormeGovLogger.writeEndMessage(GetType().Name, System.Reflection.MethodBase.GetCurrentMethod().Name);
			}
			return result;
		}
		private string checkContents(string value)
		{
			FormeGovLogger.writeStartMessage(GetType().Name, System.Reflection.MethodBase.GetCurrentMethod().Name);
			string result;
			try
			{
				// A null value always fails the contents rule, even with an empty contents list.
				if (value == null)
				{
					result = "0303";
				}
				else
				{
					string text = null;
					int contentsSize = this.definition.getContentsSize();
					int num = 0;
					// Entries act as alternatives: an equal entry is satisfied by a matching
					// value, a notEqual entry by a differing one. The first satisfied entry clears
					// the code and stops the loop. With equal "A" and equal "B", the value "B"
					// fails the first entry and passes the second, giving null. An empty list
					// leaves null, so any non-null value passes.
					while (num < contentsSize)
					{
						string contentsValue = this.definition.getContentsValue(num);
						if (this.definition.isContentsTypeEqual(num))
						{
							if (value.Equals(contentsValue))
							{
								text = null;
								break;
							}
							text = "0303";
						}
						else
						{
							if (!value.Equals(contentsValue))
							{
								text = null;
								break;
							}
							text = "0303";
						}
						num++;
					}
					result = text;
				}
			}
			finally
			{
				FormeGovLogger.writeEndMessage(GetType().Name, System.Reflection.MethodBase.GetCurrentMethod().Name);
			}
			return result;
		}
	}
}
