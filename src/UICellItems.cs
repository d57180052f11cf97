using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace app
{
	/// <summary>
	/// A row of ITEM_COUNT cells cloned from one cell; pressing a cell's button reports its index.
	/// The cells are made on Start, so ITEM_COUNT may be set until then (in an Awake, or by the
	/// parent's initialize_after_event_ for cells that hold cells); initialize_after_event_ follows
	/// once they exist.
	/// </summary>
	public class UICellItems : MonoBehaviour
	{
		public delegate void ButtonEvent(int index);
		public delegate void InitializeAfterEvent(UICellItems items, object obj);

		public event ButtonEvent on_button_event_;
		public event InitializeAfterEvent initialize_after_event_;

		public int ITEM_COUNT = 0;

		/// <summary>The cell that is cloned; it stays hidden.</summary>
		[SerializeField]
		RectTransform cell_prefab_ = null;

		/// <summary>Where the cells go; this object when empty.</summary>
		[SerializeField]
		RectTransform content_ = null;

		List<RectTransform> items_ = new List<RectTransform>();

		/// <summary>The cells, in index order (empty until Start).</summary>
		public List<RectTransform> Items
		{
			get { return items_; }
		}

		public bool initialized_ { get; private set; }

		void Start()
		{
			if (0 < ITEM_COUNT && !cell_prefab_)
			{
				Util.LogError("UICellItems: no cell to clone: " + name);
				return;
			}
			if (cell_prefab_)
			{
				cell_prefab_.gameObject.SetActive(false);
			}
			Transform parent = content_ ? content_ : transform;
			for (int i = 0; i < ITEM_COUNT; ++i)
			{
				RectTransform cell = Instantiate(cell_prefab_) as RectTransform;
				cell.name = cell_prefab_.name + i;
				cell.SetParent(parent, false);
				cell.gameObject.SetActive(true);
				Button button = cell.GetComponentInChildren<Button>();
				if (button)
				{
					int index = i;
					button.onClick.AddListener(() => OnButton(index));
				}
				items_.Add(cell);
			}
			initialized_ = true;
			if (initialize_after_event_ != null)
			{
				initialize_after_event_(this, null);
			}
		}

		void OnButton(int index)
		{
			if (on_button_event_ != null)
			{
				on_button_event_(index);
			}
		}
	}
}
