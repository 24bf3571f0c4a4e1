/*
 * Validates a single input string against one character-class or format rule chosen by a
 * definition table, and returns an error code string, or null when the value passes. The public
 * check(string) asks the InputDataDefinition built in the constructor whether a list of extra
 * allowed letters is present. It then hands off to one of two checkInputData overloads, each of
 * which picks the first rule flag the definition sets and calls the matching private check method.
 * Rules that accept extra letters build their regular expression at run time through createRegex
 * and getEscapedMetaChar. XML node checks are passed whole to DateCheck, and checkNameFullSpace is
 * a separate public check for a space-separated name.
 */
using System;
using System.Collections;
using System.Globalization;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;
using System.Xml;

namespace zentaLio.application.windsys.common
{
    /// <summary>
    /// Holds no state besides the definition, so one instance can be reused for any number of
    /// values checked against the same rule.
    /// </summary>
    class InputDataCheck
    {
        /// <summary>
        /// Error codes returned by the single-argument rule checks; callers receive these strings
        /// rather than messages, and null means the value passed.
        /// </summary>
        private const String NOT_HARFENGLISH = "0201";
        private const String NOT_HARFALLCHAR = "0202";
        private const String NOT_FULLHIRACHAR = "0203";
        private const String NOT_FULLKANACHAR = "0204";
        private const String NOT_FULLNUMERICAL = "0205";
        private const String NOT_FULLALLCHAR = "0206";
        private const String NOT_SPECIFIEDLETTER = "0207";
        private const String USE_SPACE = "0210";
        private const String ERROR_MAIL = "0230";
        private const String ERROR_RESIDENT = "0240";
        private const String ERROR_POST = "0250";
        private const String ERROR_TEL = "0260";
        /// <summary>
        /// These two longer codes are returned only by checkNameFullSpace, the second when kanaFlag
        /// is true.
        /// </summary>
        private const String ERROR_NAMEFULLSPACE = "EF0202010";
        private const String ERROR_NAMEFULLSPACE_KANA = "EF0202011";

        /// <summary>
        /// Codes for the same character rules when a list of extra allowed letters is in force, so
        /// a caller can tell the two kinds of failure apart.
        /// </summary>
        private const String NOT_HARFENGLISH_WITH_SPECIFIEDLETTER = "0211";
        private const String NOT_HARFALLCHAR_WITH_SPECIFIEDLETTER = "0212";
        private const String NOT_FULLHIRACHAR_WITH_SPECIFIEDLETTER = "0213";
        private const String NOT_FULLKANACHAR_WITH_SPECIFIEDLETTER = "0214";
        private const String NOT_FULLNUMERICAL_WITH_SPECIFIEDLETTER = "0215";
        private const string NOT_FULLALLCHAR_WITH_SPECIFIEDLETTER = "0216";

        /// <summary>
        /// Pairs of a character and its escaped form for use inside a regex character class.
        /// getEscapedMetaChar compares only the first character of each first element, so every
        /// entry must be one character long. These five characters can end, negate, form a range or
        /// escape inside brackets.
        /// </summary>
        private static readonly String[][] META_CHAR = {
           new String[] {"\\", "\\\\"}, 
           new String[] {"^", "\\^"},   
           new String[] {"[", "\\["},   
           new String[] {"]", "\\]"},   
           new String[] {"-", "\\-"}    
          };

        /// <summary>
        /// Bare character-class bodies with no brackets or anchors, spliced by createRegex together
        /// with the escaped extra letters; for example a-zA-Z with extra letters _- yields
        /// ^([a-zA-Z_\-]+)$.
        /// </summary>
        private const string REGEX_PART_HARFENGLISH = "a-zA-Z";
        private const string REGEX_PART_HARFALLCHAR = "!-~";
        private const string REGEX_PART_FULLHIRACHAR = "ぁ-ん";
        private const string REGEX_PART_FULLKANACHAR = "ァ-ヶ";
        private const string REGEX_PART_FULLNUMERICAL = "０-９";
        /// <summary>
        /// Whole-value patterns: because of the + quantifier an empty string fails every one of
        /// them, as does any character outside the range. The range !-~ covers U+0021 to U+007E, so
        /// an ASCII space is rejected.
        /// </summary>
        private const string REGEX_HARFENGLISH = "^([a-zA-Z]+)$";
        private const string REGEX_HARFALLCHAR = "^([!-~]+)$";
        private const string REGEX_FULLHIRACHAR = "^([ぁ-ん]+)$";
        private const string REGEX_FULLKANACHAR = "^([ァ-ヶ]+)$";
        private const string REGEX_FULLNUMERICAL = "^([０-９]+)$";
        /// <summary>
        /// Rejects both the ASCII space and the ideographic space U+3000 anywhere in the value, and
        /// also rejects the empty string.
        /// </summary>
        private const string REGEX_NOT_SPACE = "^([^ 　]+)$";
        private const string REGEX_MAIL = "^(([!#$%&'*+\\-/=?^_`{|}~0-9a-zA-Z]+\\.)*[!#$%&'*+\\-/=?^_`{|}~0-9a-zA-Z]+@([!#$%&'*+\\-/=?^_`{|}~0-9a-zA-Z]+\\.)*[!#$%&'*+\\-/=?^_`{|}~0-9a-zA-Z]+)$";
        /// <summary>
        /// Exactly eleven ASCII digits; checkDigitForResident relies on this having matched before
        /// it indexes the value.
        /// </summary>
        private const string REGEX_RESIDENT = "^([0-9]{11})$";
        /// <summary>
        /// Three digits, a hyphen and four digits, as in 123-4567.
        /// </summary>
        private const string REGEX_POST = "^([0-9]{3}-[0-9]{4})$";
        /// <summary>
        /// Three non-empty digit groups joined by two hyphens, each group of any length, so 1-2-3
        /// passes and 12-3456 fails.
        /// </summary>
        private const string REGEX_TEL = "^([0-9]+-[0-9]+-[0-9]+)$";

        private const string REGEX_NAMEFULLSPACE = "^([^　]+　.*[^　]+)$";

        /// <summary>
        /// Wraps the caller's table; it is set once in the constructor and read by every dispatch
        /// decision.
        /// </summary>
        private readonly InputDataDefinition definition = null;


        public InputDataCheck(Hashtable definition)
        {
            this.definition = new InputDataDefinition(definition);
        }

        /// <summary>
        /// Returns null when target passes, or one of the error codes above. With extra letters
        /// configured the rule comes from the two-argument checkInputData, otherwise from the
        /// one-argument overload, where a definition with no rule flag set gives null.
        /// </summary>
        public virtual String check(string target)
        {

            // The end message is written in the finally block, so each start message gets a
            // matching end message even when a check throws.
            FormeGovLogger.writeStartMessage(this.GetType().Name,
                MethodBase.GetCurrentMethod().Name);

            try
            {
                String errorMsg = null;

                if (definition.hasSpecifiedLetter())
                {
                    errorMsg = checkInputData(target, definition.getSpecifiedLetter());


                }
                else
                {
                    errorMsg = checkInputData(target);

                }

                return errorMsg;

            }
            finally
            {
                FormeGovLogger.writeEndMessage(this.GetType().Name,
                MethodBase.GetCurrentMethod().Name);
            }

        }

        /// <summary>
        /// Ignores this class's own rules: it builds a new DateCheck from the same underlying table
        /// on every call and returns whatever that returns, with isOmitDisabled passed through
        /// unchanged.
        /// </summary>
        public virtual String check(System.Xml.XmlNode target,
                        Boolean isOmitDisabled)
        {

            FormeGovLogger.writeStartMessage(this.GetType().Name,
                MethodBase.GetCurrentMethod().Name);

            try
            {

                return new DateCheck(definition.getDefinition()).
                                    check(target, isOmitDisabled);
            }
            finally
            {
                FormeGovLogger.writeEndMessage(this.GetType().Name,
                MethodBase.GetCurrentMethod().Name);
            }
        }

        /// <summary>
        /// Only six rules combine with extra letters; the mail, resident, post, tel and non-space
        /// flags are not consulted here. When none of the six is set, the value must consist only
        /// of the extra letters themselves.
        /// </summary>
        private String checkInputData(String target, String specifiedLetter)
        {

            FormeGovLogger.writeStartMessage(this.GetType().Name,
                MethodBase.GetCurrentMethod().Name);

            try
            {
                String errorMsg = null;
                // The flags are tested in a fixed order and only the first one set is applied, so
                // a definition with several flags is checked against the earliest of them.
                if (definition.hasHalfEnglish())
                {
                    errorMsg = checkHalfEnglish(target, specifiedLetter);
                }
                else if (definition.hasHalfAllChar())
                {

                    errorMsg = checkHalfAllChar(target, specifiedLetter);
                }
                else if (definition.hasFullHiraChar())
                {

                    errorMsg = checkFullHiraChar(target, specifiedLetter);
                }
                else if (definition.hasFullKanaChar())
                {

                    errorMsg = checkFullKanaChar(target, specifiedLetter);
                }
                else if (definition.hasFullNumeral())
                {

                    errorMsg = checkFullNumerical(target, specifiedLetter);
                }
                else if (definition.hasFullAllChar())
                {

                    errorMsg = checkFullAllChar(target, specifiedLetter);
                }
                else
                {

                    errorMsg = checkSpecifiedLetter(target, specifiedLetter);
                }

                return errorMsg;

            }
            finally
            {
                FormeGovLogger.writeEndMessage(this.GetType().Name,
                MethodBase.GetCurrentMethod().Name);
            }

        }

        /// <summary>
        /// Uses the same first-match order as the overload above, extended by five format rules. A
        /// definition with none of these eleven flags leaves errorMsg null, and the value is
        /// accepted.
        /// </summary>
        private String checkInputData(String target)
        {

            FormeGovLogger.writeStartMessage(this.GetType().Name,
                MethodBase.GetCurrentMethod().Name);

            try
            {
                String errorMsg = null;
                if (definition.hasHalfEnglish())
                {
                    errorMsg = checkHalfEnglish(target);
                }
                else if (definition.hasHalfAllChar())
                {

                    errorMsg = checkHalfAllChar(target);
                }
                else if (definition.hasFullHiraChar())
                {

                    errorMsg = checkFullHiraChar(target);
                }
                else if (definition.hasFullKanaChar())
                {

                    errorMsg = checkFullKanaChar(target);
                }
                else if (definition.hasFullNumeral())
                {

                    errorMsg = checkFullNumerical(target);
                }
                else if (definition.hasFullAllChar())
                {

                    errorMsg = checkFullAllChar(target);
                }
                else if (definition.hasMail())
                {

                    errorMsg = checkMail(target);
                }
                else if (definition.hasResident())
                {

                    errorMsg = checkResident(target);
                }
                else if (definition.hasPost())
                {

                    errorMsg = checkPost(target);
                }
                else if (definition.hasTel())
                {

                    errorMsg = checkTel(target);
                }
                else if (definition.hasNonSpace())
                {

                    errorMsg = checkNonSpace(target);
                }

                return errorMsg;

            }
            finally
            {
                FormeGovLogger.writeEndMessage(this.GetType().Name,
                MethodBase.GetCurrentMethod().Name);
            }

        }

        /// <summary>
        /// Null fails the same way as a non-matching value; the other one-argument regex checks
        /// below follow this shape with their own pattern and code.
        /// </summary>
        private String checkHalfEnglish(String value)
        {

            FormeGovLogger.writeStartMessage(this.GetType().Name,
                MethodBase.GetCurrentMethod().Name);

            try
            {

                String errorMsg = null;

                if ((value == null) || (!Regex.IsMatch(value, REGEX_HARFENGLISH)))
                {
                    errorMsg = NOT_HARFENGLISH;
                }

                return errorMsg;

            }
            finally
            {
                FormeGovLogger.writeEndMessage(this.GetType().Name,
                MethodBase.GetCurrentMethod().Name);
            }
        }

        private String checkHalfAllChar(String value)
        {

            FormeGovLogger.writeStartMessage(this.GetType().Name,
                MethodBase.GetCurrentMethod().Name);

            try
            {
                String errorMsg = null;

                if ((value == null) || (!Regex.IsMatch(value, REGEX_HARFALLCHAR)))
                {
                    errorMsg = NOT_HARFALLCHAR;
                }

                return errorMsg;

            }
            finally
            {
                FormeGovLogger.writeEndMessage(this.GetType().Name,
                MethodBase.GetCurrentMethod().Name);
            }
        }

        private String checkFullHiraChar(String value)
        {

            FormeGovLogger.writeStartMessage(this.GetType().Name,
                MethodBase.GetCurrentMethod().Name);

            try
            {

                String errorMsg = null;

                if ((value == null) || (!Regex.IsMatch(value, REGEX_FULLHIRACHAR)))
                {
                    errorMsg = NOT_FULLHIRACHAR;
                }

                return errorMsg;

            }
            finally
            {
                FormeGovLogger.writeEndMessage(this.GetType().Name,
                MethodBase.GetCurrentMethod().Name);
            }
        }

        private String checkFullKanaChar(String value)
        {


            FormeGovLogger.writeStartMessage(this.GetType().Name,
                MethodBase.GetCurrentMethod().Name);

            try
            {
                String errorMsg = null;

                if ((value == null) || (!Regex.IsMatch(value, REGEX_FULLKANACHAR)))
                {
                    errorMsg = NOT_FULLKANACHAR;
                }

                return errorMsg;

            }
            finally
            {
                FormeGovLogger.writeEndMessage(this.GetType().Name,
                MethodBase.GetCurrentMethod().Name);
            }

        }

        private String checkFullNumerical(String value)
        {



            FormeGovLogger.writeStartMessage(this.GetType().Name,
                MethodBase.GetCurrentMethod().Name);

            try
            {
                String errorMsg = null;

                if ((value == null) || (!Regex.IsMatch(value, REGEX_FULLNUMERICAL)))
                {
                    errorMsg = NOT_FULLNUMERICAL;
                }

                return errorMsg;

            }
            finally
            {
                FormeGovLogger.writeEndMessage(this.GetType().Name,
                MethodBase.GetCurrentMethod().Name);
            }

        }

        /// <summary>
        /// Walks the value by text element, so a surrogate pair or a base character with combining
        /// marks is judged as one unit, and stops at the first rejected element. A null value
        /// fails, but an empty string has no elements and passes.
        /// </summary>
        private String checkFullAllChar(String value)
        {


            FormeGovLogger.writeStartMessage(this.GetType().Name,
                MethodBase.GetCurrentMethod().Name);

            try
            {
                String errorMsg = null;

                if (value == null)
                {
                    errorMsg = NOT_FULLALLCHAR;
                }
                else
                {
                    TextElementEnumerator enu = StringInfo.GetTextElementEnumerator(value);

                    while (enu.MoveNext())
                    {

                        string c = enu.GetTextElement();

                        // An element that StringUtil.canEncode rejects and that is not a single
                        // ASCII character is refused, unless it is one of the seven listed
                        // symbols, which skip every later test.
                        if (!StringUtil.canEncode(c)
                                && (!Regex.IsMatch(c, "^([ -~])$")))
                        {
                            if (Regex.IsMatch(c, "^([―～∥－￠￡￢])$"))
                                continue;
                            errorMsg = NOT_FULLALLCHAR;
                            break;
                        }

                        // If StringUtil.getBytes throws EncoderFallbackException, the UTF-8 byte
                        // count is used instead. An element whose byte count is neither 2 nor 3 is
                        // refused, so anything that yields one byte fails here.
                        Byte[] bytes = null;
                        try
                        {
                            bytes = StringUtil.getBytes(c);
                        }
                        catch (EncoderFallbackException )
                        {
                            bytes = System.Text.Encoding.UTF8.GetBytes(c);
                        }

                        if (bytes.Length != 2 && bytes.Length != 3)
                        {
                            errorMsg = NOT_FULLALLCHAR;
                            break;
                        }

                        // Holds the ideographic space U+3000, which is refused even when its byte
                        // count passes the test above.
                        String RegEx_HalfSpace = "　";

                        if (c.Equals(RegEx_HalfSpace))
                        {
                            errorMsg = NOT_FULLALLCHAR;
                            break;
                        }
                        else if (Regex.IsMatch(c, "^([ -~])$"))
                        {
                            errorMsg = NOT_FULLALLCHAR;
                            break;
                        }

                    }
                }

                return errorMsg;

            }
            finally
            {
                FormeGovLogger.writeEndMessage(this.GetType().Name,
                MethodBase.GetCurrentMethod().Name);
            }
        }

        /// <summary>
        /// Reached when extra letters are configured but no character rule is set. createRegex with
        /// an empty class body accepts only values built entirely from the extra letters; for
        /// example, letters -_ give ^([\-_]+)$.
        /// </summary>
        private String checkSpecifiedLetter(String value, String specifiedLetter)
        {

            FormeGovLogger.writeStartMessage(this.GetType().Name,
                MethodBase.GetCurrentMethod().Name);

            try
            {
                String errorMsg = null;
                String regex = createRegex(String.Empty, specifiedLetter);

                if ((value == null) || (!Regex.IsMatch(value, regex)))
                {
                    errorMsg = NOT_SPECIFIEDLETTER;
                }

                return errorMsg;

            }
            finally
            {
                FormeGovLogger.writeEndMessage(this.GetType().Name,
                MethodBase.GetCurrentMethod().Name);
            }

        }

        /// <summary>
        /// Returns the literal code 0299 for null and for a value that InputCheck.checkAllChar
        /// rejects, and USE_SPACE for a value that contains a space or is empty. The space test
        /// runs first, so an empty value reports USE_SPACE.
        /// </summary>
        private String checkNonSpace(String value)
        {

            FormeGovLogger.writeStartMessage(this.GetType().Name,
                MethodBase.GetCurrentMethod().Name);

            try
            {
                String errorMsg = null;

                if (value == null)
                {
                    errorMsg = "0299";
                }
                else if (!Regex.IsMatch(value, REGEX_NOT_SPACE))
                {
                    errorMsg = USE_SPACE;
                }
                else if (InputCheck.checkAllChar(value) != null)
                {
                    errorMsg = "0299";
                }

                return errorMsg;

            }
            finally
            {
                FormeGovLogger.writeEndMessage(this.GetType().Name,
                MethodBase.GetCurrentMethod().Name);
            }

        }

        private String checkMail(String value)
        {

            FormeGovLogger.writeStartMessage(this.GetType().Name,
                MethodBase.GetCurrentMethod().Name);

            try
            {
                String errorMsg = null;

                if ((value == null) || (!Regex.IsMatch(value, REGEX_MAIL)))
                {
                    errorMsg = ERROR_MAIL;
                }

                return errorMsg;

            }
            finally
            {
                FormeGovLogger.writeEndMessage(this.GetType().Name,
                MethodBase.GetCurrentMethod().Name);
            }

        }

        /// <summary>
        /// Runs in two stages: the format pattern guarantees eleven ASCII digits, and only then is
        /// the check digit computed, so checkDigitForResident never sees a short or non-digit
        /// value.
        /// </summary>
        private String checkResident(String value)
        {

            FormeGovLogger.writeStartMessage(this.GetType().Name,
                MethodBase.GetCurrentMethod().Name);

            try
            {
                String errorMsg = null;

                if ((value == null) || (!Regex.IsMatch(value, REGEX_RESIDENT)))
                {
                    errorMsg = ERROR_RESIDENT;
                }
                else if (!checkDigitForResident(value))
                {
                    errorMsg = ERROR_RESIDENT;
                }

                return errorMsg;

            }
            finally
            {
                FormeGovLogger.writeEndMessage(this.GetType().Name,
                MethodBase.GetCurrentMethod().Name);
            }

        }

        private String checkPost(String value)
        {

            FormeGovLogger.writeStartMessage(this.GetType().Name,
                MethodBase.GetCurrentMethod().Name);

            try
            {
                String errorMsg = null;

                if ((value == null) || (!Regex.IsMatch(value, REGEX_POST)))
                {
                    errorMsg = ERROR_POST;
                }

                return errorMsg;

            }
            finally
            {
                FormeGovLogger.writeEndMessage(this.GetType().Name,
                MethodBase.GetCurrentMethod().Name);
            }

        }

        private String checkTel(String value)
        {

            FormeGovLogger.writeStartMessage(this.GetType().Name,
                MethodBase.GetCurrentMethod().Name);

            try
            {
                String errorMsg = null;

                if ((value == null) || (!Regex.IsMatch(value, REGEX_TEL)))
                {
                    errorMsg = ERROR_TEL;
                }

                return errorMsg;

            }
            finally
            {
                FormeGovLogger.writeEndMessage(this.GetType().Name,
                MethodBase.GetCurrentMethod().Name);
            }

        }

        /// <summary>
        /// The extra letters widen the character class rather than being checked separately, so any
        /// mix of ASCII letters and extra letters passes; with extra letters 0 and 1, ab01 passes
        /// and ab2 fails.
        /// </summary>
        private String checkHalfEnglish(String value, String specifiedLetter)
        {

            FormeGovLogger.writeStartMessage(this.GetType().Name,
                MethodBase.GetCurrentMethod().Name);

            try
            {
                String errorMsg = null;

                String regex = createRegex(REGEX_PART_HARFENGLISH, specifiedLetter);

                if ((value == null) || (!Regex.IsMatch(value, regex)))
                {
                    errorMsg = NOT_HARFENGLISH_WITH_SPECIFIEDLETTER;
                }

                return errorMsg;

            }
            finally
            {
                FormeGovLogger.writeEndMessage(this.GetType().Name,
                MethodBase.GetCurrentMethod().Name);
            }

        }

        private String checkHalfAllChar(String value, String specifiedLetter)
        {

            FormeGovLogger.writeStartMessage(this.GetType().Name,
                MethodBase.GetCurrentMethod().Name);

            try
            {
                String errorMsg = null;

                String regex = createRegex(REGEX_PART_HARFALLCHAR, specifiedLetter);

                if ((value == null) || (!Regex.IsMatch(value, regex)))
                {
                    errorMsg = NOT_HARFALLCHAR_WITH_SPECIFIEDLETTER;
                }

                return errorMsg;

            }
            finally
            {
                FormeGovLogger.writeEndMessage(this.GetType().Name,
                MethodBase.GetCurrentMethod().Name);
            }
        }

        /// <summary>
        /// Besides the widened pattern, the whole value must also pass InputCheck.checkCharUnicode;
        /// the kana and numeral overloads below add the same test.
        /// </summary>
        private String checkFullHiraChar(String value, String specifiedLetter)
        {

            FormeGovLogger.writeStartMessage(this.GetType().Name,
                MethodBase.GetCurrentMethod().Name);

            try
            {
                String errorMsg = null;

                String regex = createRegex(REGEX_PART_FULLHIRACHAR, specifiedLetter);

                if ((value == null) || (!Regex.IsMatch(value, regex))
                                    || (!InputCheck.checkCharUnicode(value)))
                {
                    errorMsg = NOT_FULLHIRACHAR_WITH_SPECIFIEDLETTER;
                }

                return errorMsg;

            }
            finally
            {
                FormeGovLogger.writeEndMessage(this.GetType().Name,
                MethodBase.GetCurrentMethod().Name);
            }

        }

        private String checkFullKanaChar(String value, String specifiedLetter)
        {

            FormeGovLogger.writeStartMessage(this.GetType().Name,
                MethodBase.GetCurrentMethod().Name);

            try
            {
                String errorMsg = null;

                String regex = createRegex(REGEX_PART_FULLKANACHAR, specifiedLetter);

                if ((value == null) || (!Regex.IsMatch(value, regex))
                                    || (!InputCheck.checkCharUnicode(value)))
                {
                    errorMsg = NOT_FULLKANACHAR_WITH_SPECIFIEDLETTER;
                }

                return errorMsg;

            }
            finally
            {
                FormeGovLogger.writeEndMessage(this.GetType().Name,
                MethodBase.GetCurrentMethod().Name);
            }

        }

        private String checkFullNumerical(String value, String specifiedLetter)
        {

            FormeGovLogger.writeStartMessage(this.GetType().Name,
                MethodBase.GetCurrentMethod().Name);

            try
            {
                String errorMsg = null;

                String regex = createRegex(REGEX_PART_FULLNUMERICAL, specifiedLetter);

                if ((value == null) || (!Regex.IsMatch(value, regex))
                                    || (!InputCheck.checkCharUnicode(value)))
                {
                    errorMsg = NOT_FULLNUMERICAL_WITH_SPECIFIEDLETTER;
                }

                return errorMsg;

            }
            finally
            {
                FormeGovLogger.writeEndMessage(this.GetType().Name,
                MethodBase.GetCurrentMethod().Name);
            }

        }

        /// <summary>
        /// Walks UTF-16 code units one by one rather than text elements. A character found in
        /// specifiedLetter only needs to pass InputCheck.checkCharUnicode, while any other
        /// character goes alone through the one-argument checkFullAllChar. specifiedLetter must not
        /// be null, since IndexOf is called on it.
        /// </summary>
        private String checkFullAllChar(String value, String specifiedLetter)
        {

            FormeGovLogger.writeStartMessage(this.GetType().Name,
                MethodBase.GetCurrentMethod().Name);

            try
            {
                String errorMsg = null;

                if (value == null)
                {
                    errorMsg = NOT_FULLALLCHAR_WITH_SPECIFIEDLETTER;
                }
                else
                {

                    int len = value.Length;

                    for (int i = 0; i < len; i++)
                    {

                        char c = value[i];


                        string c1 = c.ToString();

                        if (specifiedLetter.IndexOf(c) != -1)
                        {
                            //対象の文字が指定文字リストのいずれかに一致した場合

                            if (!InputCheck.checkCharUnicode(c1))
                            {
                                errorMsg = NOT_FULLALLCHAR_WITH_SPECIFIEDLETTER;
                                break;
                            }

                        }
                        else
                        {
                            //対象の文字が指定文字リストに一致しない場合

                            errorMsg = checkFullAllChar(c1);
                            // The one-argument result is replaced by this overload's own code. A
                            // passing character sets errorMsg back to null, and the loop breaks on
                            // the first failure, so errorMsg ends null only if every character
                            // passed.
                            if (errorMsg != null)
                            {
                                errorMsg = NOT_FULLALLCHAR_WITH_SPECIFIEDLETTER;
                                break;
                            }

                        }


                    }
                }

                return errorMsg;

            }
            finally
            {
                FormeGovLogger.writeEndMessage(this.GetType().Name,
                MethodBase.GetCurrentMethod().Name);
            }

        }

        /// <summary>
        /// Builds ^([part plus escaped letters]+)$, so the whole value must be one or more
        /// characters from the combined class. The part is inserted as is, and only the extra
        /// letters are escaped.
        /// </summary>
        private String createRegex(String regexPart, String specifiedLetter)
        {
            String metaChar = getEscapedMetaChar(specifiedLetter);

            return new StringBuilder().Append("^([").Append(regexPart).
                                    Append(metaChar).Append("]+)$").ToString();
        }

        /// <summary>
        /// Copies value, replacing each of the five META_CHAR characters with its escaped form; for
        /// example, a]-b becomes a\]\-b. value must not be null, since its Length is read.
        /// </summary>
        private String getEscapedMetaChar(String value)
        {

            StringBuilder buf = new StringBuilder();

            for (int i = 0; i < value.Length; i++)
            {
                Boolean isMetaChar = false;
                char c = value[i];
                for (int j = 0; j < META_CHAR.Length; j++)
                {
                    if (c == META_CHAR[j][0][0])
                    {
                        buf.Append(META_CHAR[j][1]);
                        isMetaChar = true;
                        break;
                    }
                }
                if (!isMetaChar)
                {
                    buf.Append(c);
                }
            }

            return buf.ToString();
        }

        /// <summary>
        /// Weights the first ten digits by 5,4,3,2,7,6,5,4,3,2, takes the sum modulo 11, and
        /// expects the eleventh digit to equal 11 minus that remainder. For 12345678903 the sum is
        /// 5+8+9+8+35+36+35+32+27+0 = 195, and 195 mod 11 = 8, so the expected digit is 11-8 = 3,
        /// which matches the last digit. Assumes value has at least eleven digit characters, as
        /// REGEX_RESIDENT ensures.
        /// </summary>
        private Boolean checkDigitForResident(String value)
        {

            FormeGovLogger.writeStartMessage(this.GetType().Name,
                MethodBase.GetCurrentMethod().Name);

            try
            {

                Boolean result = false;

                int[] digits = new int[11];

                for (int i = 0; i < 11; i++)
                {
                    digits[i] = Convert.ToInt32(value.Substring(i, 1));
                }

                int[] check = { 5, 4, 3, 2, 7, 6, 5, 4, 3, 2 };

                int total = 0;

                for (int i = 0; i < 10; i++)
                {

                    total += digits[i] * check[i];

                }

                int r = total % 11;

                int checkDigit = 11 - r;

                // A remainder of 0 gives 11 and a remainder of 1 gives 10; both are folded to 0 so
                // the expected digit stays within 0-9.
                if (checkDigit >= 10)
                {
                    checkDigit = 0;
                }

                if (digits[10] == checkDigit)
                {
                    result = true;
                }

                return result;

            }
            finally
            {
                FormeGovLogger.writeEndMessage(this.GetType().Name,
                MethodBase.GetCurrentMethod().Name);
            }

        }

        /// <summary>
        /// 氏名全角スペースのチェック
        /// </summary>
        /// <param name="value"> チェック対象の値</param>
        /// <param name="kanaFlag"> フリガナか否か true:フリガナ</param>
        /// <returns> エラーメッセージ　問題ない場合はnull </returns>

        public virtual String checkNameFullSpace(String value, Boolean kanaFlag)
        {

            // Unlike the other public checks there is no try/finally here, so the end message is
            // written only when the check returns normally. A null value makes checkRegExp return
            // false and yields an error code.
            FormeGovLogger.writeStartMessage(this.GetType().Name,
                MethodBase.GetCurrentMethod().Name);
            String errorMsg = null;


            // kanaFlag only chooses which code to return; the pattern is the same in both cases.
            if (!checkRegExp(value, REGEX_NAMEFULLSPACE))
            {
                if (!kanaFlag)
                {
                    errorMsg = ERROR_NAMEFULLSPACE;
                }
                else
                {
                    errorMsg = ERROR_NAMEFULLSPACE_KANA;
                }
            }

            FormeGovLogger.writeEndMessage(this.GetType().Name,
                MethodBase.GetCurrentMethod().Name);

            return errorMsg;
        }

        /// <summary>
        /// Returns false for null instead of passing it to Regex.IsMatch, and writes both the value
        /// and the pattern to the debug log before matching.
        /// </summary>
        private Boolean checkRegExp(String value, String regex)
        {

            FormeGovLogger.writeStartMessage(this.GetType().Name,
                MethodBase.GetCurrentMethod().Name);

            StringBuilder debugSb = new StringBuilder();
            FormeGovLogger.writeDebugMessage(debugSb.Append(" value : ").Append(value).ToString());
            debugSb.Clear();
            FormeGovLogger.writeDebugMessage(debugSb.Append(" regex : ").Append(regex).ToString());


            Boolean result = false;

            if (value != null)
            {
                result = Regex.IsMatch(value, regex);
            }

            FormeGovLogger.writeEndMessage(this.GetType().Name,
                MethodBase.GetCurrentMethod().Name);


            return result;

        }

    }
}
