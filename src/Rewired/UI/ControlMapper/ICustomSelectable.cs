/*
 * An interface for Selectable-like components. It adds a cancel event, a sprite, color and trigger
 * for the disabled highlighted state, and a flag for automatic navigation in each direction.
 * Through ICancelHandler, any implementer also receives OnCancel from the event system.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace Rewired.UI.ControlMapper {
    public interface ICustomSelectable : ICancelHandler /* custom begin */, IEventSystemHandler /* custom end */ {

        //-----------------------------------------------------------
        // RW
        // Copies of Selectable members for compatibility with the
        // Next-Gen UI Toolkit which doesn't have Selectable

        event UnityAction CancelEvent;

        Sprite disabledHighlightedSprite { get; set; }
        Color disabledHighlightedColor { get; set; }
        string disabledHighlightedTrigger { get; set; }

        bool autoNavUp { get; set; }
        bool autoNavDown { get; set; }
        bool autoNavLeft { get; set; }
        bool autoNavRight { get; set; }
        //-----------------------------------------------------------

    }

}
