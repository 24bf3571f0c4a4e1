/*
 * Wraps the parsed definition of a single-item character check and validates its shape once, when
 * it is constructed. The definition is a Hashtable that maps element names to ArrayLists of nested
 * Hashtables. The constructor keeps only the first "char" entry and runs checkDefinition. The
 * hasRange and hasContents overloads it calls record existRange and existContents as side effects,
 * so the parameterless accessors return values fixed at construction. The getters used by
 * CharCheck walk the same nested lists and rely on that validation. Problems raise
 * FormeGovException with code 1 for a malformed or repeated element and code 2 for a missing one.
 */
namespace zentaLio.application.windsys.common
{
	using System;
	using System.Collections;
	internal class CharDefinition
	{
		internal const string ELEMENT_CHAR = "char";
		internal const string ELEMENT_RANGE = "range";
		internal const string ELEMENT_CONTENTS = "contents";
		internal const string ELEMENT_NUMBER = "number";
		internal const string ELEMENT_EQUAL = "equal";
		internal const string ELEMENT_WITHIN = "within";
		internal const string ELEMENT_VALUE = "value";
		internal const string ELEMENT_NOTEQUAL = "notEqual";
		private readonly Hashtable definition;
		private bool existRange;
		private bool existContents;
		public CharDefinition(Hashtable definition)
		{
			// The constructor keeps only the first "char" entry; rejecting more than one is left
			// to isCheck.
			ArrayList arrayList = (ArrayList)definition["char"];
			Hashtable hashtable = null;
			try
			{
				hashtable = (Hashtable)arrayList[0];
			}
			catch (InvalidCastException)
			{
				// A first "char" item that is not a Hashtable is reported as malformed, code 1.
				throw new FormeGovException(1, "単項目チェックの内容に誤りがあります。", 80, ".ctor");
			}
			this.checkDefinition(hashtable);
			// The stored table is the inner "char" table, so every getter starts its lookup at
			// "range" or "contents".
			this.definition = hashtable;
		}
		public static bool isCheck(Hashtable definition)
		{
			FormeGovLogger.writeStartMessage(typeof(CharDefinition).Name, System.Reflection.MethodBase.GetCurrentMethod().Name);
			bool result;
			try
			{
				bool flag = definition.Contains("char");
				// This is true only when a "char" key exists; more than one "char" entry throws
				// instead of returning.
				if (flag && ((ArrayList)definition["char"]).Count > 1)
				{
					throw new FormeGovException(1, "単項目チェックの内容に誤りがあります。", 115, "isCheck");
				}
				result = flag;
			}
			finally
			{
				FormeGovLogger.writeEndMessage(typeof(CharDefinition).Name, System.Reflection.MethodBase.GetCurrentMethod().Name);
			}
			return result;
		}
		private void checkDefinition(Hashtable definition)
		{
			FormeGovLogger.writeStartMessage(GetType().Name, System.Reflection.MethodBase.GetCurrentMethod().Name);
			try
			{
				if (this.hasRange(definition))
				{
					this.checkRangeDefinition(definition);
				}
				if (this.hasContents(definition))
				{
					this.checkContentsDefinition(definition);
				}
			}
			finally
			{
				FormeGovLogger.writeEndMessage(GetType().Name, System.Reflection.MethodBase.GetCurrentMethod().Name);
			}
		}
		internal virtual bool hasRange()
		{
			return existRange;
		}
		private bool hasRange(Hashtable definition)
		{
			FormeGovLogger.writeStartMessage(GetType().Name, System.Reflection.MethodBase.GetCurrentMethod().Name);
			bool result;
			try
			{
				// Setting the field here is what makes the parameterless hasRange meaningful after
				// construction.
				existRange = definition.Contains("range");
				// At most one range element is allowed, unlike contents, which may repeat.
				if (existRange && ((ArrayList)definition["range"]).Count > 1)
				{
					throw new FormeGovException(1, "単項目チェックの内容に誤りがあります。", 207, "hasRange");
				}
				result = existRange;
			}
			finally
			{
				FormeGovLogger.writeEndMessage(GetType().Name, System.Reflection.MethodBase.GetCurrentMethod().Name);
			}
			return result;
		}
		internal virtual bool hasContents()
		{
			return existContents;
		}
		private bool hasContents(Hashtable definition)
		{
			FormeGovLogger.writeStartMessage(GetType().Name, System.Reflection.MethodBase.GetCurrentMethod().Name);
			bool result;
			try
			{
				existContents = definition.Contains("contents");
				result = existContents;
			}
			finally
			{
				FormeGovLogger.writeEndMessage(GetType().Name, System.Reflection.MethodBase.GetCurrentMethod().Name);
			}
			return result;
		}
		private void checkRangeDefinition(Hashtable definition)
		{
			FormeGovLogger.writeStartMessage(GetType().Name, System.Reflection.MethodBase.GetCurrentMethod().Name);
			try
			{
				ArrayList arrayList = (ArrayList)definition["range"];
				Hashtable hashtable = null;
				try
				{
					hashtable = (Hashtable)arrayList[0];
				}
				catch (InvalidCastException)
				{
					throw new FormeGovException(2, "単項目チェックの内容に期待した要素が存在しません。", 299, "checkRangeDefinition");
				}
				// The range must contain exactly one "number"; if it is absent the error is code
				// 2, and if it appears twice, code 1.
				if (!hashtable.Contains("number"))
				{
					throw new FormeGovException(2, "単項目チェックの内容に期待した要素が存在しません。", 304, "checkRangeDefinition");
				}
				if (((ArrayList)hashtable["number"]).Count > 1)
				{
					throw new FormeGovException(1, "単項目チェックの内容に誤りがあります。", 310, "checkRangeDefinition");
				}
				// Exactly one of "equal" and "within" must be present, as judged by
				// InputCheck.hasEmptyElement. Both present gives code 1, and neither gives code 2.
				bool flag = InputCheck.hasEmptyElement(hashtable, "equal");
				bool flag2 = InputCheck.hasEmptyElement(hashtable, "within");
				if (flag && flag2)
				{
					throw new FormeGovException(1, "単項目チェックの内容に誤りがあります。", 317, "checkRangeDefinition");
				}
				if (!flag && !flag2)
				{
					throw new FormeGovException(2, "単項目チェックの内容に期待した要素が存在しません。", 321, "checkRangeDefinition");
				}
				// getRangeNumber later parses this value with int.Parse and relies on this check
				// having passed.
				if (!InputCheck.isNumber(InputCheck.getDefinitionValue(hashtable, "number")))
				{
					throw new FormeGovException(1, "単項目チェックの内容に誤りがあります。", 326, "checkRangeDefinition");
				}
			}
			finally
			{
				FormeGovLogger.writeEndMessage(GetType().Name, System.Reflection.MethodBase.GetCurrentMethod().Name);
			}
		}
		private void checkContentsDefinition(Hashtable definition)
		{
			FormeGovLogger.writeStartMessage(GetType().Name, System.Reflection.MethodBase.GetCurrentMethod().Name);
			try
			{
				ArrayList arrayList = (ArrayList)definition["contents"];
				int count = arrayList.Count;
				for (int i = 0; i < count; i++)
				{
					Hashtable hashtable = null;
					try
					{
						// Each contents item must be a Hashtable holding exactly one "value" and
						// exactly one of "equal" or "notEqual", with the same code 1 and code 2
						// split as for range.
						hashtable = (Hashtable)arrayList[i];
					}
					catch (InvalidCastException)
					{
						throw new FormeGovException(2, "単項目チェックの内容に期待した要素が存在しません。", 380, "checkContentsDefinition");
					}
					if (!hashtable.Contains("value"))
					{
						throw new FormeGovException(2, "単項目チェックの内容に期待した要素が存在しません。", 385, "checkContentsDefinition");
					}
					if (((ArrayList)hashtable["value"]).Count > 1)
					{
						throw new FormeGovException(1, "単項目チェックの内容に誤りがあります。", 391, "checkContentsDefinition");
					}
					bool flag = InputCheck.hasEmptyElement(hashtable, "equal");
					bool flag2 = InputCheck.hasEmptyElement(hashtable, "notEqual");
					if (flag && flag2)
					{
						throw new FormeGovException(1, "単項目チェックの内容に誤りがあります。", 398, "checkContentsDefinition");
					}
					if (!flag && !flag2)
					{
						throw new FormeGovException(2, "単項目チェックの内容に期待した要素が存在しません。", 402, "checkContentsDefinition");
					}
				}
			}
			finally
			{
				FormeGovLogger.writeEndMessage(GetType().Name, System.Reflection.MethodBase.GetCurrentMethod().Name);
			}
		}
		internal virtual int getRangeNumber()
		{
			FormeGovLogger.writeStartMessage(GetType().Name, System.Reflection.MethodBase.GetCurrentMethod().Name);
			int result;
			try
			{
				// The value is found at definition["range"][0]["number"], read through
				// InputCheck.getValue and parsed. It should be called only when hasRange() is
				// true, or the casts fail.
				result = int.Parse(InputCheck.getValue((ArrayList)((Hashtable)((ArrayList)this.definition["range"])[0])["number"]));
			}
			finally
			{
				FormeGovLogger.writeEndMessage(GetType().Name, System.Reflection.MethodBase.GetCurrentMethod().Name);
			}
			return result;
		}
		internal virtual bool isRangeTypeEqual()
		{
			FormeGovLogger.writeStartMessage(GetType().Name, System.Reflection.MethodBase.GetCurrentMethod().Name);
			bool result;
			try
			{
				// Only the presence of "equal" is tested; validation guarantees that otherwise
				// "within" is present.
				result = ((Hashtable)((ArrayList)this.definition["range"])[0]).Contains("equal");
			}
			finally
			{
				FormeGovLogger.writeEndMessage(GetType().Name, System.Reflection.MethodBase.GetCurrentMethod().Name);
			}
			return result;
		}
		internal virtual int getContentsSize()
		{
			FormeGovLogger.writeStartMessage(GetType().Name, System.Reflection.MethodBase.GetCurrentMethod().Name);
			int count;
			try
			{
				// CharCheck iterates contents indexes from 0 up to this count minus one.
				count = ((ArrayList)this.definition["contents"]).Count;
			}
			finally
			{
				FormeGovLogger.writeEndMessage(GetType().Name, System.Reflection.MethodBase.GetCurrentMethod().Name);
			}
			return count;
		}
		internal virtual string getContentsValue(int index)
		{
			FormeGovLogger.writeStartMessage(GetType().Name, System.Reflection.MethodBase.GetCurrentMethod().Name);
			string value;
			try
			{
				// The index selects the contents item, and its single "value" is read through
				// InputCheck.getValue.
				value = InputCheck.getValue((ArrayList)((Hashtable)((ArrayList)this.definition["contents"])[index])["value"]);
			}
			finally
			{
				FormeGovLogger.writeEndMessage(GetType().Name, System.Reflection.MethodBase.GetCurrentMethod().Name);
			}
			return value;
		}
		internal virtual bool isContentsTypeEqual(int index)
		{
			FormeGovLogger.writeStartMessage(GetType().Name, System.Reflection.MethodBase.GetCurrentMethod().Name);
			bool result;
			try
			{
				// False means the item was validated to hold "notEqual" instead.
				result = ((Hashtable)((ArrayList)this.definition["contents"])[index]).Contains("equal");
			}
			finally
			{
				FormeGovLogger.writeEndMessage(GetType().Name, System.Reflection.MethodBase.GetCurrentMethod().Name);
			}
			return result;
		}
	}
}
