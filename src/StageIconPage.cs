/*
 * Builds one page of ten stage icons from a prefab, laid out as a 3x3 grid with a tenth icon below
 * the middle column. Setup instantiates and positions the icons for the page's stage range.
 * ResetIcon later re-runs each icon's Setup in child order, for example with keep_out or
 * open_event changed.
 */
using UnityEngine;
using UnityEngine.UI;

namespace app
{
    public class StageIconPage : MonoBehaviour
    {
        public StageIcon[] StageIcons { get { return staeg_icons_; } }

        const int PAGE_ICON_NUM = 10;

        /// <summary>
        /// Grid offsets in icon units for each of the ten slots; slot 9 sits at (0, -2), two rows
        /// below the center.
        /// </summary>
        readonly int[] PAGE_ICON_PLACE_X = {-1,0,1,-1,0,1,-1,0,1,0};
        readonly int[] PAGE_ICON_PLACE_Y = {1,1,1,0,0,0,-1,-1,-1,-2};
        

        StageIcon[] staeg_icons_ = new StageIcon[PAGE_ICON_NUM];

        [SerializeField]
        RectTransform IconCenterNode;
        [SerializeField]
        GameObject IconPrefab;
        [SerializeField]
        int IconSpanSizeX=8;
        [SerializeField]
        int IconSpanSizeY=8;
        
        /// <summary>
        /// Offset is (size + span) * place, so a 100-pixel icon with span 8 at place -1 moves -108;
        /// place 0 gives 0.
        /// </summary>
        private int CalcIconDelta( int icon_size , int span_size , int place)
        {
            if (place == 0)
            {
                return 0;
            }

            int ret =  (icon_size+span_size)*place;

            return ret;
        }

        public void Setup(int page_no , bool open_event)
        {
            // Page numbers are 0-based: page 0 holds stages 1 to 10, and page 2 holds stages 21 to
            // 30.
            int page_base_no = page_no*PAGE_ICON_NUM;

            RectTransform prefab_recttransform= IconPrefab.GetComponent<RectTransform>();
            // The prefab's rect size is scaled by this object's lossyScale and truncated to an
            // int, so the offsets are in the same world units Translate uses.
            int prefab_rect_w = ((int)( prefab_recttransform.rect.width * this.transform.lossyScale.x));
            int prefab_rect_h = ((int)( prefab_recttransform.rect.height* this.transform.lossyScale.y));

        
            for(int i = 0; i<PAGE_ICON_NUM;i++)
            {
                int stage_no = page_base_no+i+1;

                var obj = GameObject.Instantiate(IconPrefab);
                obj.name = stage_no.ToString();

                // Passing false keeps the prefab's local position, so every icon starts at the
                // center node before it is offset.
                obj.transform.SetParent(IconCenterNode.transform , false);

                var stage_icon=obj.GetComponent<StageIcon>();
                stage_icon.Setup(stage_no , false , open_event);

                stage_icon.transform.Translate(
                    (float)CalcIconDelta(prefab_rect_w , IconSpanSizeX , PAGE_ICON_PLACE_X[i])
                    ,(float)CalcIconDelta(prefab_rect_h,IconSpanSizeY , PAGE_ICON_PLACE_Y[i])
                    ,0);

                // StageIcons is indexed by layout slot, so entry i is stage page_base_no + i + 1.
                StageIcons[i] = stage_icon;
            }

        }

        public void ResetIcon(int page_no ,bool keep_out,bool open_event=false)
        {
            int page_base_no = page_no*PAGE_ICON_NUM;

            // Every child of IconCenterNode is treated as a StageIcon in creation order, and stage
            // numbers are assigned by child index.
            for(int i = 0; i<IconCenterNode.transform.childCount;i++)
            {
                int stage_no = page_base_no+i+1;

                var stageicon = IconCenterNode.transform.GetChild(i).GetComponent<StageIcon>();
                stageicon.Setup(stage_no,keep_out,open_event);
            }
        }

        // Start is called before the first frame update
        void Start()
        {
        }
    }
}
