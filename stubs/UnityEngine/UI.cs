// Stand-in for UnityEngine.UI: components that hold their state (text, colour, sprite, listeners, values); no layout or rendering.
using System.Text;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI {
	public abstract class Graphic : UIBehaviour {
		Color m_Color = Color.white;

		public virtual Color color { get { return m_Color; } set { m_Color = value; } }
		public RectTransform rectTransform { get { return transform as RectTransform; } }

		/// <summary>
		/// Empty in this stub; in Unity it marks the graphic's layout, vertices and material for
		/// rebuilding.
		/// </summary>
		public virtual void SetAllDirty() { }
	}

	public abstract class MaskableGraphic : Graphic {
	}

	public class Text : MaskableGraphic {
		string m_Text = "";
		TextGenerator m_Generator;

		public virtual string text { get { return m_Text; } set { m_Text = value ?? ""; } }
		public int fontSize { get; set; } = 14;
		public float lineSpacing { get; set; } = 1f;
		public TextAnchor alignment { get; set; }
		public TextGenerator cachedTextGenerator { get { return m_Generator ?? (m_Generator = new TextGenerator()); } }
	}

	public class Image : MaskableGraphic {
		public Sprite sprite { get; set; }
	}

	public class Selectable : UIBehaviour {
		public bool interactable { get; set; } = true;
	}

	public class Button : Selectable {
		ButtonClickedEvent m_OnClick = new ButtonClickedEvent();

		public ButtonClickedEvent onClick { get { return m_OnClick; } set { m_OnClick = value; } }

		[System.Serializable]
		public class ButtonClickedEvent : UnityEvent {
		}
	}

	public class InputField : Selectable {
		public enum ContentType { Standard, Alphanumeric, EmailAddress, Password }
		public enum CharacterValidation { None, Alphanumeric, EmailAddress }

		const string EmailSpecialCharacters = "!#$%&'*+-/=?^_`{|}~";
		string m_Text = "";
		ContentType m_ContentType;

		public string text {
			get { return m_Text; }
			set {
				string v = value ?? "";
				if (characterValidation != CharacterValidation.None) {
					StringBuilder sb = new StringBuilder();
					foreach (char ch in v) {
						if (Valid(sb, ch)) sb.Append(ch);
					}
					v = sb.ToString();
				}
				m_Text = characterLimit > 0 && v.Length > characterLimit ? v.Substring(0, characterLimit) : v;
			}
		}

		public ContentType contentType {
			get { return m_ContentType; }
			set {
				m_ContentType = value;
				characterValidation = value == ContentType.Alphanumeric ? CharacterValidation.Alphanumeric
					: value == ContentType.EmailAddress ? CharacterValidation.EmailAddress : CharacterValidation.None;
			}
		}

		public CharacterValidation characterValidation { get; set; }
		public int characterLimit { get; set; }
		public Graphic placeholder { get; set; }

		/// <summary>
		/// Empty in this stub; in Unity a click activates the field for editing.
		/// </summary>
		public virtual void OnPointerClick(PointerEventData eventData) { }

		bool Valid(StringBuilder sb, char ch) {
			bool alnum = (ch >= 'a' && ch <= 'z') || (ch >= 'A' && ch <= 'Z') || (ch >= '0' && ch <= '9');
			if (alnum || characterValidation == CharacterValidation.Alphanumeric) return alnum;
			if (ch == '@') return sb.ToString().IndexOf('@') < 0;
			if (ch == '.') return sb.Length == 0 || sb[sb.Length - 1] != '.';
			return EmailSpecialCharacters.IndexOf(ch) >= 0;
		}
	}

	public class Slider : Selectable {
		public class SliderEvent : UnityEvent<float> { }
		float m_Value;

		public float minValue { get; set; } = 0f;
		public float maxValue { get; set; } = 1f;
		public SliderEvent onValueChanged = new SliderEvent();
		public float value {
			get { return m_Value; }
			set {
				float v = value < minValue ? minValue : value > maxValue ? maxValue : value;
				if (v == m_Value) return;
				m_Value = v;
				onValueChanged.Invoke(v);
			}
		}
	}

	public class ScrollRect : UIBehaviour {
		public RectTransform content { get; set; }
		/// <summary>
		/// A plain stored value in this stub; in Unity it is computed from the content's bounds,
		/// and setting it scrolls the content.
		/// </summary>
		public float verticalNormalizedPosition { get; set; }
	}

	public abstract class LayoutGroup : UIBehaviour {
		public RectOffset padding { get; set; } = new RectOffset();
	}

	public abstract class HorizontalOrVerticalLayoutGroup : LayoutGroup {
	}

	public class HorizontalLayoutGroup : HorizontalOrVerticalLayoutGroup {
	}

	public class VerticalLayoutGroup : HorizontalOrVerticalLayoutGroup {
	}

	public class GridLayoutGroup : LayoutGroup {
	}

	public class LayoutElement : UIBehaviour {
		public virtual float preferredWidth { get; set; } = -1f;
		public virtual float preferredHeight { get; set; } = -1f;
	}

	public class GraphicRaycaster : BaseRaycaster {
	}
}
