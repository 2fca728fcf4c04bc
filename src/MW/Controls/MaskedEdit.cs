using System;
using System.ComponentModel;
using System.Windows.Forms;
using System.Collections;

namespace MW.Controls {
	/// <summary>
	/// This class extends and emulates the characteristics of a 
	/// Windows text box and provides it with input masking support 
	/// facility. Masks can be Custom, PhoneNumbers, ZIPCodes and
	/// Social Security numbers. The mask characters and the 
	/// characters they accept are :<BR>
	/// <P>
	/// 0				= 	digit<BR>
	/// 9				= 	digit or space<BR>
	/// L				= 	lowercase letter<BR>
	/// l				= 	lowercase letter or space<BR>
	/// U				= 	uppercase letter<BR>
	/// u				= 	uppercase letter or space<BR>
	/// A				= 	letter<BR>
	/// a				= 	letter or space<BR>
	/// D				= 	letter or digit<BR>
	/// d				= 	letter, digit or space<BR>
	/// C				= 	any character<BR>
	/// All other characters of the mask are shown as literals.
	/// 
	/// For example, setting the mask as "(000)000-00-00" will result in 
	/// the control displaying (___)___-__-__, and setting the digits
	/// using the "Value" property will result the control displaying
	/// the value mask properly.
	/// </P>
	/// </summary>
	[ToolboxItem(true)]
	public class MaskedEdit : System.Windows.Forms.TextBox {

		/// <summary>
		/// Key into RegExps for the pattern that lists every mask character. '@' is not in that
		/// pattern, so in a mask it is a literal.
		/// </summary>
		private const char		MASK_KEY = '@';
		/// <summary>
		/// constant defining the format for social security number
		/// </summary>
		private const string	SSN	=	"000-00-0000";
		/// <summary>
		/// constant defining the format for phone numbers
		/// </summary>
		private const string	PHONE = "(000)000-00-00";
		/// <summary>
		/// constant defining the format for zip codes
		/// </summary>
		private const string	ZIP = "00000-9999";
		/// <summary>
		/// variable which stores the mask for the control
		/// </summary>
		private string			m_mask;
		/// <summary>
		/// variable which stores the format for the control
		/// </summary>
		private string			m_format;
		/// <summary>
		/// variable which stores the current input mask type
		/// </summary>
		private InputMaskType	m_maskType;
		/// <summary>
		/// Variable which is used to specify the character 
		/// to be used as indicator for input value, 
		/// for example, "_" which is the  default input char.
		/// </summary>
		private char			m_inpChar;
		/// <summary>
		/// Variable which determines whether the mask is
		/// changed or not
		/// </summary>
		private bool			m_maskChg;
		/// <summary>
		/// Variable which determines whether the standard mask for
		/// the control is changed or not
		/// </summary>
		private bool			m_stdmaskChg;
		/// <summary>
		/// variable which stores the regular expressions 
		/// which are used to specify the format for controls
		/// </summary>
		private Hashtable		m_regexps;
		/// <summary>
		/// variable which stores the position 
		/// at which masks are defined.
		/// </summary>
		private Hashtable		m_posNdx;
		/// <summary>
		/// variable which stores the caret position 
		/// inside the control
		/// </summary>
		private int				m_caret;
		/// <summary>
		/// variable which determines whether to throw 
		/// invalid format exception or not
		/// </summary>
		private bool			m_errInvalid;
		/// <summary>
		/// variable which stores the number of required characters 
		/// as set by in the format
		/// </summary>
		private int				m_reqdCnt;
		/// <summary>
		/// variable which stores the number of optional characters
		/// as specified in the format
		/// </summary>
		private int				m_optCnt;
		/// <summary>
		/// variable which stores the starting position of the caret
		/// inside the control
		/// </summary> 
		private int _SelectionStart;
		/// <summary>
		/// variable which stores the selection length of the caret
		/// inside the control
		/// </summary>
		private int _SelectionLength = -1;

		private int _MaxLength;
		
		private MW.Core.Device.InputMode inputModeType;

		public object tag;

		/// <summary>Creates a new instance of MaskedEdit.</summary>
		public MaskedEdit() {
			m_maskType = InputMaskType.None;
			m_inpChar = '_';
			m_mask = "";
			m_format = "";
			m_caret = 0;
			m_errInvalid = false;
			this.Multiline = false;
		}
		/// 
		/// <summary>Specifies the value entered into the mask positions, 
		/// as defined by the <paramref name="InputMask"/>, without the literals
		/// and without the <paramref name="InputChar"/> placeholders.</summary>
		public virtual string	Value {
			get {
				// With a mask, this walks the mask and the text in step and keeps only entries at
				// mask positions. Literals, spaces and placeholders are dropped. Example: mask
				// "(000)000-00-00" with text "(123)456-78-90" gives "1234567890".
				if (m_maskType == InputMaskType.None) {
					return this.Text;
				} else {
					string rv = "";
					string m = this.InputMask;
					string t = this.Text;
					
					try {
						// Text that fails the mask yields "". An exception part way through
						// returns whatever was collected so far.
						if (IsValidString(t)) {
							int j = 0;
							for (int i = 0; i < m.Length; i ++) {
								if (IsMaskChar(m[i])
									&& !(t[j] == ' ' || t[j] == m_inpChar))
								{
									rv = rv + t[j];
								} else if (m[i] == '\\') {
									i ++;
								}
								j ++;
							}
						}
					} catch (Exception) {
					}
					return rv;
				}
			}
			set {
				if (m_maskType == InputMaskType.None) {
					this.Text = value;
				} else {
					string newvalue = "";
					int k = 0;
					// Count of characters beyond the required ones. Optional cells, whose pattern
					// accepts a space, are filled only while this surplus lasts.
					int valuecnt = value.Length - m_reqdCnt;
					if (value == "") {
						// An empty value blanks the field. Selection length -1 makes OnGotFocus
						// highlight one cell.
						this.Text = m_format;
						this._SelectionStart = 0;
						this._SelectionLength = -1;
					} else if ((value.Length >= m_reqdCnt) 
							&& (value.Length <= m_reqdCnt + m_optCnt)) 
					{
						for (int j = 0; j < m_format.Length; j ++) {
							if ((k < value.Length) 
								&& (m_format[j] == m_inpChar)) 
							{
								if (
									((string)this.RegExps[InputMask[(int)m_posNdx[j]]])
									.IndexOf(' ') != -1
								) {
									if (valuecnt > 0) {
										newvalue = newvalue + value[k ++];
										valuecnt --;
									} else {
										newvalue = newvalue + m_format[j];
									}
								} else {
									newvalue = newvalue + value[k ++];
								}
							} else {
								newvalue = newvalue + m_format[j];
							}
						}
					} else {
						// With ErrorInvalid off, newvalue stays "". That fails IsValidString
						// whenever the mask has a required cell, so Text is left unchanged.
						if (m_errInvalid) {
							throw new 
								ApplicationException
								("Input String Does Not Match Input Mask");
						}
					}
					if (IsValidString(newvalue)) {
						this.Text = newvalue;
					} else {
						if (m_errInvalid) {
							throw new 
								ApplicationException
								("Input String Does Not Match Input Mask");
						}
					}
				}
			}
		}
		/// 
		/// <summary>Indicates if the entire text box contents comply with 
		/// the character set and length permitted by the <paramref name="InputMask"/>.</summary>
		public bool IsValid {
			get {
				return IsValidString(this.Text);
			}
		}
		/// 
		/// <summary>Specifies whether to throw exception when the 
		/// input does not match the format</summary>
		public bool ErrorInvalid {
			get {
				return m_errInvalid;
			}
			set {
				m_errInvalid = value;
			}
		}
		///
		/// <summary>Gets or sets whether the control supports multiple lines.</summary>
		public bool Multiline {
			get {
				return base.Multiline;
			}
			set {
				base.Multiline = value;
			}
		}
		///
		/// <summary>Gets the current selection's start point.</summary>
		public int SelectionStart {
			get{
				return base.SelectionStart;
			}
		}

		///
		/// <summary>Gets the current selection's Length.</summary>
		public int SelectionLength {
			get{
				return base.SelectionLength;
			}
		}
		/// 
		/// <summary>Specifies the text, as formatted by the 
		/// <paramref name="InputMask"/>, including the literals and the
		/// <paramref name="InputChar"/> placeholders.</summary>
		public override string	Text {
			get {
				return base.Text;
			}
			set {
				if (m_maskType == InputMaskType.None) {
					base.Text = value;
				} else {
					if (value == "") {
						// Setting it to default value
						base.Text = m_format;
					} else if (value.Length == m_format.Length) 
					{
						// check if the string is valid and 
						// matches exactly the regular expression.
						bool isvalid = true;
						// Only placeholder cells are checked, and each must hold a valid character
						// or the placeholder itself. Literal cells are taken as given.
						for (int i = 0; isvalid && i < m_format.Length; i ++) {
							if (m_format[i] == m_inpChar 
								&& (!IsValidChar(value[i], (int)m_posNdx[i]))
							) {
								isvalid &= (value[i] == m_inpChar);
							}
						}
						// A full-length value that fails is dropped without an exception.
						// ErrorInvalid applies only to the later branch.
						if (isvalid) {
							base.Text = value;
						}
					} else if ((IsValidString(value)) 
							&& (value.Length < m_format.Length)) 
					{
						// Pad the string with the rest of the format
						// so that its length is equal to the mask length.
						string tmp = m_format.Substring(value.Length);
						base.Text = value + tmp;
					
					} else if (m_errInvalid) {
						throw new ApplicationException("Input String Does Not Match Input Mask");
					}
				}
			}
		}
		/// 
		/// <summary>Gets or sets the character used to represent the absence 
		/// of user input.</summary>
		public char InputChar {
			get {
				return m_inpChar;
			}
			set {
				m_inpChar = value;
				// Re-applying the mask rebuilds the format string with the new placeholder.
				InputMask = m_mask;
			}
		}
		/// 
		/// <summary>Specifies the standard input mask currently used or 
		/// in use for the control, such as <paramref name="Phone"/> numbers
		/// and <paramref name="ZipCodes"/>. This can be <paramref name="Custom"/> too.</summary>
		public InputMaskType StdInputMask {
			get {
				return m_maskType;
			}
			set {
				// StdInputMask and InputMask set each other. Each flag stops the other setter from
				// calling back, which would otherwise recurse without end.
				m_stdmaskChg = true;
				m_maskType = value;
				if (!m_maskChg) {
					switch(value) {
						// Custom keeps the current mask. Only the standard types replace it.
						case InputMaskType.Custom : break;
						case InputMaskType.None : InputMask = "";	break;
						case InputMaskType.SSN : InputMask = SSN;	break;
						case InputMaskType.Phone : InputMask = PHONE;	break;
						case InputMaskType.Zip : InputMask = ZIP;	break;
						default : throw new ApplicationException("Invalid InputMaskType"); 
					}
				}
				m_stdmaskChg = false;
			}
		}
		/// 
		/// <summary>Specifies the format of the data accepted 
		/// by the text box as it is being edited. Default
		/// value is empty, which means no mask. The mask 
		/// characters are described with the class.</summary>
		/// 
		public string InputMask {
			get {
				return m_mask;
			}
			set {
				m_maskChg = true;
				m_mask = value;
				if (!m_stdmaskChg) {
					switch(value) {
						case "" : StdInputMask = InputMaskType.None; break;
						case SSN : StdInputMask = InputMaskType.SSN; break;
						case PHONE : StdInputMask = InputMaskType.Phone; break;
						case ZIP : StdInputMask = InputMaskType.Zip; break;
						default : StdInputMask = InputMaskType.Custom; break;
					}
				}
				// Text that is still valid under the new format is kept and re-laid out through a
				// Value round trip. Otherwise the field is reset to a blank format.
				SetupMask();
				if (this.Text.Length == 0 || !IsValidString(this.Text)) {
					this.Text = m_format;
				} else {
					Value = Value;
				}
				// The length limit always follows the format length after a mask change.
				base.MaxLength = m_format.Length;
				this._MaxLength = m_format.Length;
				m_maskChg = false;
			}
		}

		public int MaxLength {
			get {
				return this._MaxLength;
			}
			set {
				// An outside value is honoured only while no mask is set, or from inside the mask
				// setters, so a masked field's length cannot differ from its format.
				if (m_maskChg || m_stdmaskChg || StdInputMask == InputMaskType.None) {
					base.MaxLength = value;
					this._MaxLength = value;
				}
			}
		}
		/// 
		/// <summary>Returns if the string <paramref name="s"/> passed matches the format specified
		/// in the <paramref name="InputMask"/></summary>
		private bool	IsValidString(string s) {
			bool rv = true;
			// Only the first format-length characters are checked. A missing cell counts as valid
			// only if it is optional. Optional cells also accept a space or the placeholder.
			for (int i = 0; rv && i < m_format.Length; i++) {
				if (m_format[i] == m_inpChar) {
					if (i >= s.Length) {
						rv = ((string)RegExps[InputMask[(int)m_posNdx[i]]]).IndexOf(' ') != -1;
					} else {
						rv = IsValidChar(s[i], (int)m_posNdx[i]);
						if (!rv) {
							rv |= (((string)RegExps[InputMask[(int)m_posNdx[i]]])
									.IndexOf(' ') != -1)
								&& (s[i] == ' ' || s[i] == m_inpChar);
						}
					}
				} else if (i < s.Length) {
					rv = s[i] == m_format[i];
				}
			}
			return rv;
		}
		/// 
		/// <summary>Returns the regular expressions list for each of the input mask characters
		/// currently defined.</summary>
		private Hashtable		RegExps {
			get {
				// Built lazily on first use. IsValidChar tests one character at a time, so these
				// unanchored patterns act as whole matches. The letter classes include Cyrillic
				// ranges.
				if (m_regexps == null) {
					m_regexps = new Hashtable();
					m_regexps.Add('0', "[0-9]");
					m_regexps.Add('9', "[0-9 ]");
					m_regexps.Add('L', "[a-zа-я]");
					m_regexps.Add('l', "[a-zа-я ]");
					m_regexps.Add('U', "[A-ZА-Я]");
					m_regexps.Add('u', "[A-ZА-Я ]");
					m_regexps.Add('A', "[a-zA-Zа-яА-Я]");
					m_regexps.Add('a', "[a-zA-Zа-яА-Я ]");
					m_regexps.Add('D', "[a-zA-Zа-яА-Я0-9]");
					m_regexps.Add('d', "[a-zA-Zа-яА-Я0-9 ]");
					m_regexps.Add('C', ".");
					m_regexps.Add(MASK_KEY, "[09LlUuAaDdC]");
				}
				return m_regexps;
			}
		}

		/// 
		/// <summary>Occurs when the control gets focus.</summary>
		protected override void OnGotFocus(EventArgs e) {
			// -1 means "not yet set". One cell is highlighted so the next keystroke overwrites it.
			if (this._SelectionLength == -1)
				this._SelectionLength = 1;
			if (this._SelectionStart == -1)
				this._SelectionStart = 0;
			Select(_SelectionStart, _SelectionLength);
			base.OnGotFocus(e);
		}
		/// 
		/// <summary>Handles key presses before they reach the text box.</summary>
		protected override void OnKeyDown( KeyEventArgs e) {
			// Delete is blocked in a masked field until OnKeyUp; a field with no mask lets it delete.
			if (e.KeyCode == Keys.Delete && this.StdInputMask != InputMaskType.None) this.ReadOnly = true;
			switch (e.KeyData) {
				case Keys.Up:
				case Keys.Down:
					// Up and Down are swallowed so they cannot move the caret off the masked cell.
					e.Handled = true;
					break;
				default:
					base.OnKeyDown(e);					
					break;
			}
		}
		protected override void OnKeyUp( KeyEventArgs e) {
			if (this.StdInputMask == InputMaskType.None) {
				base.OnKeyUp (e);
				return;
			}
			int position = this._SelectionStart;
			// The stored selection is re-applied because the base text box may have moved it on
			// this key.
			Select(this._SelectionStart, this._SelectionLength);
			switch (e.KeyData) {
				case Keys.Left: {
					// Arrows jump over literals to the previous or next placeholder. At either end
					// Prev or Next returns the same position, and the selection is left alone.
					int index = Prev(position);
					if (index != position) {
						base.SelectionStart = index;
						base.SelectionLength = 1;
						this._SelectionStart = index;
						this._SelectionLength = 1;
					}
					m_caret = index;
				}
				break;
				case Keys.Right: {
					int index = Next(position);
					if (index != position) {
						Select(index, 1);
						base.SelectionStart = index;
						base.SelectionLength = 1;
						this._SelectionStart = index;
						this._SelectionLength = 1;
					}
					m_caret = index;
				}
				break;
				case Keys.Delete:
					// This lifts the read-only state set in OnKeyDown, so Delete never changes
					// masked text.
					if (this.ReadOnly) {
						this.ReadOnly = false;
						break;
					}
					break;
				default: base.OnKeyUp (e);	break;
			}
		}

		protected override void OnKeyPress( KeyPressEventArgs e) {
			if (this.StdInputMask == InputMaskType.None) {
				base.OnKeyPress (e);
				return;
			}
			Select(this._SelectionStart, this._SelectionLength);
			int carretPosition = this._SelectionStart;
			int selectLength = this._SelectionLength;

			// Backspace blanks the previous placeholder cell and selects it.
			if (e.KeyChar == (char)8) {
				int i;
				string str = this.Text;
				i = Prev(carretPosition);
				if (i != carretPosition) {
					// On the last cell, if that cell is already empty, the cell before it is
					// cleared. Otherwise the last cell itself is cleared and the caret stays.
					// Example: phone format of length 14 with the caret at 13.
					if ((carretPosition + 1) == this.MaxLength) {
						if (str.Substring(carretPosition, 1) == this.InputChar.ToString()) {
						this.Text = str.Substring(0,i)+this.m_inpChar.ToString()+str.Substring(i+1);
						base.SelectionStart = i;
						base.SelectionLength = 1;
						this._SelectionStart = i;
						this._SelectionLength = 1;
						} else {
							this.Text = str.Substring(0,carretPosition)+this.m_inpChar.ToString();
							base.SelectionStart = carretPosition;
							base.SelectionLength = 1;
							this._SelectionStart = carretPosition;
							this._SelectionLength = 1;
						}
					} else {
						this.Text = str.Substring(0,i)+this.m_inpChar.ToString()+str.Substring(i+1);
						base.SelectionStart = i;
						base.SelectionLength = 1;
						this._SelectionStart = i;
						this._SelectionLength = 1;
					}
				}
				m_caret = i;
				e.Handled = true;
				return;
			}

			// A caret resting on a literal is moved to the first placeholder, since Next(-1) scans
			// from the start.
			if (m_format[carretPosition] != m_inpChar) {
				carretPosition = Next(-1);
				selectLength = 1;
			}
			if (IsValidChar(e.KeyChar, (int)m_posNdx[carretPosition])) {		
				string str = "";
				str = this.Text.Substring(0,carretPosition);
				str += e.KeyChar.ToString();
				// The typed character replaces the first selected cell. The rest of the selection
				// becomes placeholders, and the tail of the text is kept.
				if ((carretPosition + selectLength) != this._MaxLength) {
					try {
						str += m_format.Substring(carretPosition+1, selectLength-1);
						str += this.Text.Substring(carretPosition+selectLength);
					} catch (System.ArgumentOutOfRangeException) {
					}
				} else {
					str += m_format.Substring(carretPosition+1);				
				}
				this.Text = str;
				carretPosition = Next(carretPosition);
				base.SelectionStart = carretPosition;
				this._SelectionStart = carretPosition;
				m_caret = carretPosition;
				base.SelectionLength = 1;
				this._SelectionLength = 1;
			}
			// Always handled, so the base box never inserts the key itself. Characters the cell's
			// pattern rejects are simply dropped.
			e.Handled = true;
		}
		/// 
		/// <summary>Returns <paramref name="true"/> if the character <paramref name="input"/> which is
		/// passed is a valid character as specified in the format</summary>
		private bool	IsValidChar(char input, int pos) {
			return System.Text.RegularExpressions.Regex.IsMatch(
						input.ToString(), (string)RegExps[InputMask[pos]]);
		}
		/// 
		/// <summary>Returns <paramref name="true"/> if the character <paramref name="input"/> which is
		/// passed is a valid mask character as specified in the mask.</summary>
		private bool	IsMaskChar(char input) {
			return System.Text.RegularExpressions.Regex.IsMatch(input.ToString(), (string)RegExps[MASK_KEY]);
		}
		/// 
		/// <summary>It reformats the mask into the proper regular expressions as
		/// mentioned above.</summary>
		private void	SetupMask() {
			// Each mask character becomes one placeholder and literals are copied. Patterns
			// containing a space count as optional, the others as required. Example:
			// "(000)000-00-00" gives "(___)___-__-__" with 10 required and 0 optional.
			string m = InputMask;
			m_format = "";
			if (m_posNdx == null) {
				m_posNdx = new Hashtable();
			} else {
				m_posNdx.Clear();
			}
			m_reqdCnt = 0;
			m_optCnt = 0;
			for (int i = 0, j = 0; i < m.Length; i++) {
				if (IsMaskChar(m[i])) {
					// j advances with i on every pass, so keys equal mask indices, and only
					// mask-character positions get an entry.
					m_posNdx.Add(j, i);
					m_format = m_format + m_inpChar;
					if (((string)RegExps[InputMask[i]]).IndexOf(' ') != -1) {
						m_optCnt ++;
					} else {
						m_reqdCnt ++;
					}
				} else {
					m_format = m_format + m[i];
				}
				j ++;
			}
		}
		/// <summary>
		/// Returns startPos when no placeholder lies before it.
		/// </summary>
		private int Prev(int startPos) {
			int i = startPos, j = i;
			while (i > 0) {
				i --;
				if (m_format[i] == m_inpChar) return i;
			}
			return j;
		}
		/// <summary>
		/// Returns startPos when no placeholder lies after it within _MaxLength.
		/// </summary>
		private int Next(int startPos) {
			int i = startPos, j = i;
			while (i < this._MaxLength - 1) {
				i ++;
				if (m_format[i] == m_inpChar) return i;
			}
			return j;
		}

		public MW.Core.Device.InputMode InputModeType {
			get { return this.inputModeType; }
		}

		public void SetInputMaskFromRegex(string str, int length) {
			// These three exact patterns switch the mask off. The two password forms also cap the
			// length.
			if (str == "\\w+@\\w+") { // email
				StdInputMask = InputMaskType.None;
				this.Text = "";
				return;
			}
			if (str == "\\w*") { // password1
				StdInputMask = InputMaskType.None;
				this.Text = "";
				// Accepted because the type is None at this point.
				MaxLength = length;
				return;
			}
			if (str == "\\w+") { // password2
				StdInputMask = InputMaskType.None;
				this.Text = "";
				MaxLength = length;
				return;
			}
			this.Text = "";
			InputMask = string.Empty;
			InputChar = '_';
			MaxLength = length;
			StdInputMask = InputMaskType.Custom;
			InputMask = string.Empty;
			// Translates a small regex subset. \w{n} gives n 'C' cells, \d{n} gives n required
			// digits, \w+ or \w* give `length` 'C' cells, and \d+ or \d* give `length` optional
			// digits. Other characters are copied as literals. Example: "\d{3}-\d{2}" gives
			// "000-00".
			for(int i = -1; i < str.Length - 1; ) {
				if(nextChar(str, ref i) == '\\') {
					i = i + 1;
					int start, j = 0;
					string entry;
					if(str[i] == 'w') {
						inputModeType = MW.Core.Device.InputMode.Text;
						MW.Core.Device.SetInputMode(this, inputModeType);
						// On a Smartphone platform, any \w turns masking off entirely and stops
						// parsing.
						if (MW.Core.Device.Platform == MW.Core.Device.PlatformType.Smartphone) {
							StdInputMask = InputMaskType.None;
							return;
						}
						if  (nextChar(str, ref i) == '{') {
							#region simpleMask
							entry = "" + nextChar(str, ref i);
							start = i;
							// Digits up to '}' are collected, so counts of more than one digit
							// work.
							while (nextChar(str, ref i) != '}') {start++; entry = entry + str[start];}
							this.InputMask = this.InputMask + BuildSolidMask('C', Int32.Parse(entry));
							this.InputChar = '_';
							#endregion
						} else if (str[i] == '+') {
							this.InputMask =  this.InputMask + BuildSolidMask('C', length);
							// Unbounded forms use a space placeholder, so unfilled cells show as
							// blank.
							this.InputChar = ' ';
						} else if (str[i] == '*') {
							this.InputMask =  this.InputMask + BuildSolidMask('C', length);
							this.InputChar = ' ';
						}
					} else if(str[i] == 'd') {
						inputModeType = MW.Core.Device.InputMode.Numbers;
						MW.Core.Device.SetInputMode(this, inputModeType);
						if (nextChar(str, ref i) == '{') {
							#region simpleMask
							entry = "" + nextChar(str, ref i);
							start = i;
							while (nextChar(str, ref i) != '}') {j = j + 1; entry = entry + str[start+j];}
							this.InputMask = this.InputMask + BuildSolidMask('0', Int32.Parse(entry));
							this.InputChar = '_';
							#endregion
						} else if (str[i] == '+') {
							InputMask =  this.InputMask + BuildSolidMask('9', length);
							this.InputChar = ' ';
						} else if (str[i] == '*') {
							InputMask =  this.InputMask + BuildSolidMask('9', length);
							this.InputChar = ' ';
						}
					}
				} else {
					this.InputMask = this.InputMask + str[i];
				}
			}
		}
		/// <summary>
		/// Past the end this returns '\n' without advancing i. The sentinel matches none of '\\',
		/// '{' or '}'.
		/// </summary>
		private char nextChar(string str, ref int i) {
			if(i+1 < str.Length) {
				i++;
				return str[i];
			}
			else return '\n';
		}
		/// <summary>
		/// A length of zero or less gives "".
		/// </summary>
		public string BuildSolidMask(char c, int length) {
			string solidMask = "";
			for (int i=0;i<length;i++) solidMask = solidMask + c;
			return solidMask;
		}
	}
}
