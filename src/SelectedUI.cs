/*
 * Drives a highlight Image and an Animator for a selectable UI Text. Selection plays
 * AnimationToPlay from its start and shows the highlight, and pointer hover shows or hides it.
 * Deselect, submit and click all hide the highlight and stop the animator's playback. Start caches
 * the Button, hooks its onClick, falls back to the highlight's Animator and hides the highlight,
 * so highlight must be assigned before Start runs.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

[RequireComponent(typeof(Selectable))]
    [RequireComponent(typeof(Text))]
    public class SelectedUI : MonoBehaviour, ISelectHandler, IDeselectHandler, ISubmitHandler, IPointerClickHandler, IPointerEnterHandler, IPointerExitHandler
    {
        Button thisButton;

        public Image highlight;

        public Animator capAnimator;
        public string AnimationToPlay;

        public bool showDisabled = false;
        // Use this for initialization
        void Start()
        {
            if (GetComponent<Button>())
            {
                thisButton = GetComponent<Button>();
                thisButton.onClick.AddListener(() => { OnClick(); });
            }

            if (!capAnimator)
            {
                capAnimator = highlight.GetComponent<Animator>();
            }
            highlight.enabled = false;
        }

        public void OnSelect(BaseEventData eventData)
        {
            // Layer -1 with normalized time 0 restarts the state from its beginning on every
            // selection.
            capAnimator.Play(AnimationToPlay, -1,0);
            highlight.enabled = true;
        }

        public void OnDeselect(BaseEventData eventData)
        {
            highlight.enabled = false;
            capAnimator.StopPlayback();
        }

        // this one is triggered by controller input
        public void OnSubmit(BaseEventData eventData)
        {
            highlight.enabled = false;
            capAnimator.StopPlayback();
        }

        // This one is mouse input
        public void OnPointerClick(PointerEventData eventData)
        {
            highlight.enabled = false;
            capAnimator.StopPlayback();
        }

        // onClick from button selection
        void OnClick()
        {
        }

        public void OnPointerEnter(PointerEventData eventData)
        {
            highlight.enabled = true;
        }

        public void OnPointerExit(PointerEventData eventData)
        {
            // Pointer exit hides the highlight even while the element is still selected.
            highlight.enabled = false;
        }
    }
