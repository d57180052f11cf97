using UnityEngine;
using UnityEngine.UI;

namespace app {
  /// <summary>
  /// Shows either a fixed message or localized text for a label key; a message set with SetMessage
  /// takes priority over the label.
  /// </summary>
  [RequireComponent(typeof(Text))]
  public class LabeledText : MonoBehaviour
  {
    private string massage_ = string.Empty;
    /// <summary>
    /// Records the language used for the last label lookup; it is Unknown when a message or empty
    /// text is shown.
    /// </summary>
    private SystemLanguage language_ = SystemLanguage.Unknown;

    [SerializeField]
    private string label_ = "Text Label";
    [SerializeField]
    private string label_android_ = string.Empty;
    [SerializeField]
    private string label_ios_ = string.Empty;

    private void ApplyText()
    {
      language_ = SystemLanguage.Unknown;
      Text t = this.GetComponent<Text>();
      if (!Extensions.IsNullOrEmpty(this.massage_))
      {
        t.text = this.massage_;
      }
      else if (!Extensions.IsNullOrEmpty(label_))
      {
        t.text = TextManager.GetText(this.label_);
        language_ = TextManager.GetLanguage();
      }
      else
      {
        t.text = string.Empty;
      }
    }

    /// <summary>
    /// A non-empty platform label (the iOS label on iOS, the Android label elsewhere) permanently
    /// replaces label_ before the text is applied.
    /// </summary>
    private void ApplyPlatformText()
    {
      string platform_label = Application.platform == RuntimePlatform.IPhonePlayer ? label_ios_ : label_android_;
      if (!Extensions.IsNullOrEmpty(platform_label))
      {
        label_ = platform_label;
      }
      ApplyText();
    }

    /// <summary>
    /// 表示語言の更新
    /// </summary>
    public void Refresh() {
      ApplyPlatformText();
    }

    /// <summary>
    /// ラベルを設定
    /// </summary>
    /// <param name="label">ラベル名</param>
    public void SetLabel(string label)
    {
        label_ = label;
        massage_ = string.Empty;
        ApplyText();
    }

    /// <summary>
    /// メッセージを設定
    /// </summary>
    /// <param name="message">メッセージ</param>
    public void SetMessage(string message)
    {
        // Clearing the label means a later Refresh or OnEnable keeps showing this message.
        label_ = string.Empty;
        this.massage_ = message;
        var text = this.GetComponent<Text>();
        text.text = this.massage_;
    }

    /// <summary>
    /// メッセージを取得
    /// </summary>
    /// <returns>メッセージ</returns>
    public string GetMessage()
    {
        return massage_;
    }

    /// <summary>
    /// テキストの文字列を取得
    /// </summary>
    /// <returns>テキスト</returns>
    public string GetTextObjString()
    {
        Text t = this.GetComponent<Text>();
        return t.text;
    }

    /// <summary>
    /// Reapplies the text on each enable so it follows any language change made while the object
    /// was disabled.
    /// </summary>
    void OnEnable()
    {
      ApplyPlatformText();
    }
  }

}
