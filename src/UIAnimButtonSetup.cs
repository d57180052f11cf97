/*
 * On disable, puts an animated button or toggle back into a resting state. It resets the child
 * "anim_Base" to unit scale, jumps the Animator to a "Base Layer.dummy" state when one exists, and
 * for a non-interactable control sets the Disabled trigger and clears Normal. Awake caches the
 * components that OnDisable checks before acting.
 */
using UnityEngine;
using UnityEngine.UI;

namespace app
{
  public class UIAnimButtonSetup : MonoBehaviour
  {
    private Animator anim_;

    private Transform child_anim_base_ = null;

    /// <summary>
    /// Set at the end of Awake; until then OnDisable returns at once.
    /// </summary>
    private bool initialized_ = false;

    private int dummy_hash_ = Animator.StringToHash("Base Layer.dummy");

    private int normal_trigger = Animator.StringToHash("Normal");

    private int disable_trigger = Animator.StringToHash("Disabled");

    private Vector3 default_scale_ = Vector3.one;

    void Awake()
    {
      anim_ = GetComponent<Animator>();
      child_anim_base_ = transform.FindChild("anim_Base");
      default_scale_ = transform.localScale;
      button_ = GetComponent<Button>();
      toggle_ = GetComponent<Toggle>();
      initialized_ = true;
    }

    private Button button_;
    private Toggle toggle_;

    void OnDisable()
    {
      if (initialized_ == false)
      {
        return;
      }

      if (child_anim_base_ == null)
      {
        return;
      }

      // Objects with neither a Button nor a Toggle are left untouched.
      if (button_ == null && toggle_ == null)
      {
        return;
      }

      // Clears any scale the animation had applied to the child.
      child_anim_base_.localScale = Vector3.one;

      if (anim_ != null)
      {
        // HasState is checked so that Play is called only when the controller has the dummy state.
        if (anim_.HasState(0, dummy_hash_))
        {
          anim_.Play(dummy_hash_);
        }
      }

      if (button_ != null)
      {
        if (button_.interactable == false)
        {
          // Disabled is set and Normal is reset, so the next transition goes to the disabled look
          // rather than the normal one.
          anim_.SetTrigger(disable_trigger);
          anim_.ResetTrigger(normal_trigger);
        }
      }

      if (toggle_ != null)
      {
        if (toggle_.interactable == false)
        {
          anim_.SetTrigger(disable_trigger);
          anim_.ResetTrigger(normal_trigger);
        }
      }
    }
  }
}
