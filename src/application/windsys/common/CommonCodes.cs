/*
 * Declares two code enumerations whose members carry a Description label and a DefaultValue code
 * string. Two extension methods on System.Enum read those attributes through reflection. GetCode
 * returns the string code and GetCodeName returns the label. Each falls back to the member name
 * when the attribute is absent.
 */
namespace zentaLio.application.windsys.common
{
	using System;
	using System.ComponentModel;
	using System.Reflection;
	using DescriptionAttribute = System.ComponentModel.DescriptionAttribute;
	public static class CommonCodes
	{
		/// <summary>
		/// The codes "0" to "9" follow declaration order, so here each member's underlying int
		/// matches its code.
		/// </summary>
		public enum ControlTypeCode
		{
			[System.ComponentModel.Description("初期表示")]
			[DefaultValue("0")]
			INIT,
			[System.ComponentModel.Description("再表示")]
			[DefaultValue("1")]
			RELOAD,
			[System.ComponentModel.Description("再開")]
			[DefaultValue("2")]
			RESTART,
			[System.ComponentModel.Description("基本情報設定")]
			[DefaultValue("3")]
			BASIC_INFO_SET,
			[System.ComponentModel.Description("手続切替")]
			[DefaultValue("4")]
			CHANGE_PROC,
			[System.ComponentModel.Description("様式切替")]
			[DefaultValue("5")]
			CHANGE_FORM,
			[System.ComponentModel.Description("様式選択")]
			[DefaultValue("6")]
			ADD_FORM,
			[System.ComponentModel.Description("続紙追加")]
			[DefaultValue("7")]
			ADD_COPY_FORM,
			[System.ComponentModel.Description("続紙削除")]
			[DefaultValue("8")]
			DEL_COPY_FORM,
			[System.ComponentModel.Description("API")]
			[DefaultValue("9")]
			API
		}
		/// <summary>
		/// These codes skip numbers, so the underlying int differs from the code. PART_AMEND is the
		/// sixth member, with value 5 but code "013", so use GetCode rather than casting.
		/// </summary>
		public enum ProcTypeCode
		{
			[System.ComponentModel.Description("新規申請")]
			[DefaultValue("001")]
			NEW_APPLY,
			[System.ComponentModel.Description("連名申請")]
			[DefaultValue("002")]
			JOIN_NAME,
			[System.ComponentModel.Description("署名追加")]
			[DefaultValue("003")]
			SIGNATURE_AD,
			[System.ComponentModel.Description("送信のみ")]
			[DefaultValue("004")]
			SEND_ONLY,
			[System.ComponentModel.Description("状況照会")]
			[DefaultValue("005")]
			STATE_REFERENCE,
			[System.ComponentModel.Description("部分補正")]
			[DefaultValue("013")]
			PART_AMEND,
			[System.ComponentModel.Description("再提出")]
			[DefaultValue("014")]
			REAMEND,
			[System.ComponentModel.Description("取下げ依頼")]
			[DefaultValue("016")]
			CANCEL_REQUEST,
			[System.ComponentModel.Description("連絡先情報変更")]
			[DefaultValue("018")]
			CHANGE_CONTACT,
			[System.ComponentModel.Description("申請者情報変更")]
			[DefaultValue("019")]
			CHANGE_USER,
			[System.ComponentModel.Description("第三者による署名検証")]
			[DefaultValue("021")]
			THIRD_PARTY_VERIFY,
			[System.ComponentModel.Description("申請書作成")]
			[DefaultValue("022")]
			WRITE_APPLY,
			[System.ComponentModel.Description("添付書類署名")]
			[DefaultValue("023")]
			SIGN_ATTACHED,
			[System.ComponentModel.Description("申請書送信")]
			[DefaultValue("024")]
			APPLY_SEND,
			[System.ComponentModel.Description("グループ申請")]
			[DefaultValue("031")]
			GROUP_APPLY
		}
		public static string GetCodeName(this System.Enum value)
		{
			// The member's field is found by its ToString name. ControlTypeCode.API.GetCodeName()
			// returns "API" because that is its Description text.
			DescriptionAttribute descriptionAttribute = (DescriptionAttribute)Attribute.GetCustomAttribute(value.GetType().GetField(value.ToString()), typeof(DescriptionAttribute));
			if (descriptionAttribute != null)
			{
				return descriptionAttribute.Description;
			}
			return value.ToString();
		}
		public static string GetCode(this System.Enum value)
		{
			// DefaultValue stores an object, so ToString turns it into the code text, "013" for
			// PART_AMEND. An enum member without the attribute, such as DayOfWeek.Monday, returns
			// its member name "Monday".
			DefaultValueAttribute defaultValueAttribute = (DefaultValueAttribute)Attribute.GetCustomAttribute(value.GetType().GetField(value.ToString()), typeof(DefaultValueAttribute));
			if (defaultValueAttribute != null)
			{
				return defaultValueAttribute.Value.ToString();
			}
			return value.ToString();
		}
	}
}
