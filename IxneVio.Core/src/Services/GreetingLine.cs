/*
 * Holds the value types used to pick how a mail greets its recipient: a parsed greeting line, a
 * person whose gender and title are worked out on demand, one past mail, and the result of reading
 * a mail history. The two records compare, hash and print by every field in declaration order.
 * SalutationPerson turns its stored fields into an effective gender and title by asking a
 * SalutationData instance, so both methods need that data passed in. HistoryResult is a mutable
 * bag that pairs a chosen AddressForm with the last greeting found from each side and a text
 * reason.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Text;



namespace WelnoTix.MailClient.IxneVio.Services
{
	/// <summary>
	/// Immutable value describing one greeting; two instances are equal only when their runtime
	/// type and all five fields match.
	/// </summary>
	public sealed record GreetingLine
	{
		private readonly AddressForm _form;
		private readonly string _text;
		private readonly NameGender _gender;
		private readonly string _title;
		private readonly string _name;
		public AddressForm Form
		{
			get => _form;
			init => _form = value;
		}
		public string Text
		{
			get => _text;
			init => _text = value;
		}
		public NameGender Gender
		{
			get => _gender;
			init => _gender = value;
		}
		public string Title
		{
			get => _title;
			init => _title = value;
		}
		public string Name
		{
			get => _name;
			init => _name = value;
		}

		public GreetingLine(AddressForm Form, string Text, NameGender Gender, string Title, string Name)
		{
			_form = Form;
			_text = Text;
			_gender = Gender;
			_title = Title;
			_name = Name;
		}

		/// <summary>
		/// Produces text such as "GreetingLine { Form = X, Text = Hi, Gender = Unknown, Title = ,
		/// Name = Ann }". PrintMembers returns true, so a space always comes before the closing
		/// brace.
		/// </summary>
		public override string ToString()
		{
			StringBuilder stringBuilder = new StringBuilder();
			stringBuilder.Append("GreetingLine");
			stringBuilder.Append(" { ");
			if (PrintMembers(stringBuilder))
			{
				stringBuilder.Append(' ');
			}
			stringBuilder.Append('}');
			return stringBuilder.ToString();
		}

		private bool PrintMembers(StringBuilder builder)
		{
			// Throws InsufficientExecutionStackException instead of overflowing the stack when
			// printing runs very deep.
			RuntimeHelpers.EnsureSufficientExecutionStack();
			builder.Append("Form = ");
			builder.Append(Form.ToString());
			builder.Append(", Text = ");
			// Appending as object writes nothing for a null string, so a null field shows as an
			// empty value.
			builder.Append((object?)Text);
			builder.Append(", Gender = ");
			builder.Append(Gender.ToString());
			builder.Append(", Title = ");
			builder.Append((object?)Title);
			builder.Append(", Name = ");
			builder.Append((object?)Name);
			return true;
		}

		public override int GetHashCode()
		{
			// Folds each field hash into the running total by multiplying by a fixed constant and
			// adding. The arithmetic wraps on overflow rather than failing, and the field order
			// matters for the result.
			return ((((EqualityComparer<Type>.Default.GetHashCode(EqualityContract) * -1521134295 + EqualityComparer<AddressForm>.Default.GetHashCode(_form)) * -1521134295 + EqualityComparer<string>.Default.GetHashCode(_text)) * -1521134295 + EqualityComparer<NameGender>.Default.GetHashCode(_gender)) * -1521134295 + EqualityComparer<string>.Default.GetHashCode(_title)) * -1521134295 + EqualityComparer<string>.Default.GetHashCode(_name);
		}

		public bool Equals(GreetingLine? other)
		{
			// The same reference returns true at once. Otherwise the type contract and then each
			// field are compared in turn, stopping at the first mismatch.
			if ((object?)this != other)
			{
				if ((object?)other != null && EqualityContract == other.EqualityContract && EqualityComparer<AddressForm>.Default.Equals(_form, other._form) && EqualityComparer<string>.Default.Equals(_text, other._text) && EqualityComparer<NameGender>.Default.Equals(_gender, other._gender) && EqualityComparer<string>.Default.Equals(_title, other._title))
				{
					return EqualityComparer<string>.Default.Equals(_name, other._name);
				}
				return false;
			}
			return true;
		}

		/// <summary>
		/// Copies every field; a with expression on this record starts from such a copy.
		/// </summary>
		private GreetingLine(GreetingLine original)
		{
			_form = original._form;
			_text = original._text;
			_gender = original._gender;
			_title = original._title;
			_name = original._name;
		}

		public void Deconstruct(out AddressForm Form, out string Text, out NameGender Gender, out string Title, out string Name)
		{
			Form = this.Form;
			Text = this.Text;
			Gender = this.Gender;
			Title = this.Title;
			Name = this.Name;
		}
	}

	public sealed class SalutationPerson
	{
		public string GivenName
		{
			get;
			set;
		} = string.Empty;
		public string Surname
		{
			get;
			set;
		} = string.Empty;
		public string Title
		{
			get;
			set;
		} = string.Empty;
		public NameGender Gender
		{
			get;
			set;
		}
		public bool GenderFixed
		{
			get;
			set;
		}
		public TitleEntry TitleOverride
		{
			get;
			set;
		}

		/// <summary>
		/// The given name is looked up only when the gender is still Unknown and not fixed. A fixed
		/// Unknown stays Unknown.
		/// </summary>
		public NameGender EffectiveGender(SalutationData data)
		{
			if (!GenderFixed && Gender == NameGender.Unknown)
			{
				return data.GenderOf(GivenName);
			}
			return Gender;
		}

		/// <summary>
		/// A blank or whitespace title yields an empty string, whatever the override or language.
		/// Without an override the title goes to the data's lookup as stored, along with the
		/// language. With an override it is trimmed and resolved against that entry through the
		/// static Resolve.
		/// </summary>
		public string EffectiveTitle(SalutationData data, NameGender gender, string? language = null)
		{
			if (!string.IsNullOrWhiteSpace(Title))
			{
				if (TitleOverride == null)
				{
					return data.ResolveTitle(Title, gender, language);
				}
				return SalutationData.Resolve(TitleOverride, Title.Trim(), gender);
			}
			return string.Empty;
		}
	}
	/// <summary>
	/// One mail in a conversation history: whether the user sent it, its UTC time, and its plain
	/// body text.
	/// </summary>
	public sealed record HistoryMail
	{
		private readonly bool _fromMe;
		private readonly DateTime _utc;
		private readonly string _bodyText;
		public bool FromMe
		{
			get => _fromMe;
			init => _fromMe = value;
		}
		public DateTime Utc
		{
			get => _utc;
			init => _utc = value;
		}
		public string BodyText
		{
			get => _bodyText;
			init => _bodyText = value;
		}

		public HistoryMail(bool FromMe, DateTime Utc, string BodyText)
		{
			_fromMe = FromMe;
			_utc = Utc;
			_bodyText = BodyText;
		}

		public override string ToString()
		{
			StringBuilder stringBuilder = new StringBuilder();
			stringBuilder.Append("HistoryMail");
			stringBuilder.Append(" { ");
			if (PrintMembers(stringBuilder))
			{
				stringBuilder.Append(' ');
			}
			stringBuilder.Append('}');
			return stringBuilder.ToString();
		}

		private bool PrintMembers(StringBuilder builder)
		{
			RuntimeHelpers.EnsureSufficientExecutionStack();
			builder.Append("FromMe = ");
			builder.Append(FromMe.ToString());
			builder.Append(", Utc = ");
			// DateTime.ToString uses the current culture, so the printed time varies by machine
			// settings.
			builder.Append(Utc.ToString());
			builder.Append(", BodyText = ");
			builder.Append((object?)BodyText);
			return true;
		}

		public override int GetHashCode()
		{
			return ((EqualityComparer<Type>.Default.GetHashCode(EqualityContract) * -1521134295 + EqualityComparer<bool>.Default.GetHashCode(_fromMe)) * -1521134295 + EqualityComparer<DateTime>.Default.GetHashCode(_utc)) * -1521134295 + EqualityComparer<string>.Default.GetHashCode(_bodyText);
		}

		public bool Equals(HistoryMail? other)
		{
			if ((object?)this != other)
			{
				if ((object?)other != null && EqualityContract == other.EqualityContract && EqualityComparer<bool>.Default.Equals(_fromMe, other._fromMe) && EqualityComparer<DateTime>.Default.Equals(_utc, other._utc))
				{
					return EqualityComparer<string>.Default.Equals(_bodyText, other._bodyText);
				}
				return false;
			}
			return true;
		}

		private HistoryMail(HistoryMail original)
		{
			_fromMe = original._fromMe;
			_utc = original._utc;
			_bodyText = original._bodyText;
		}

		public void Deconstruct(out bool FromMe, out DateTime Utc, out string BodyText)
		{
			FromMe = this.FromMe;
			Utc = this.Utc;
			BodyText = this.BodyText;
		}
	}
	/// <summary>
	/// Outcome of a history scan. Both greetings may be null when none was found, and Reason starts
	/// empty rather than null.
	/// </summary>
	public sealed class HistoryResult
	{
		public AddressForm Form
		{
			get;
			set;
		}
		public GreetingLine? LastOwnGreeting
		{
			get;
			set;
		}
		public GreetingLine? LastTheirGreeting
		{
			get;
			set;
		}
		public string Reason
		{
			get;
			set;
		} = string.Empty;
	}
}
