/*
 * Tracks one star on the score gauge. Awake caches the star's image, animator and starting color,
 * and Initialize restores that color and clears the flag. ScoreClear turns the star white and
 * enables its animator, but only the first time after each Initialize.
 */
using UnityEngine;
using UnityEngine.UI;

namespace app.main
{
	public class UIScoreStar : MonoBehaviour
	{
		readonly int unique_trigger_hash_ = Animator.StringToHash("UniqueTrigger");
		
		Image	image_;
		public Image GetImage 
		{
			get {
				return image_;
			}
		}

		Animator anim_;
		bool is_clear = false;
		Color not_clear_color_ = Color.white;
		
		void Awake()
		{
			image_ = GetComponent<Image>();
			anim_ = GetComponent<Animator>();
			not_clear_color_ = image_.color;
		}
		
		public void 
		Initialize()
		{
			is_clear = false;
			image_.color = not_clear_color_;
		}

		public void 
		ScoreClear()
		{
			if(is_clear) return;

			anim_.enabled = true;
			is_clear = true;
			image_.color = Color.white;
		}
	}
}
