/*
 * Holds one ranking row's icon, name, rank and score widgets, which HiScoreFrame fills.
 */
using UnityEngine;
using UnityEngine.UI;


namespace app
{
  public class HighScoreUI : MonoBehaviour
  {
    public Image icon_;
    public Text name_;
    public NumberText rank_;
    public NumberText score_;

    // Use this for initialization
    void Start()
    {

    }
  }
}
