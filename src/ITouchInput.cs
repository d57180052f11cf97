/*
 * Contract for touch receivers, which get down, up, drag and flick events, each with a TouchInfo.
 */
using UnityEngine;

namespace app
{
  public interface ITouchInput
  {
    int prio_ { get; }

    bool IsPause { get; }

    bool IsTouchInputProcess(TouchInfo info);

    void OnDown(TouchInfo info);

    void OnUp(TouchInfo info);

    void OnDrag(TouchInfo info);

    void OnFlick(TouchInfo info);
  }
}
