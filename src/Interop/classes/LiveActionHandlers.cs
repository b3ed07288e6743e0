/*
 * Declares one interface per live action, each listing the calls a tool panel makes into the
 * editor that previews that action; some calls return an int and some return nothing, and no type
 * here holds state.
 */
namespace Photooptimizer.Interop.classes
{
    /// <summary>
    /// Implemented by the image editors of the live actions and called by their tool panels.
    /// </summary>
    public interface ILiveCuttingActionHandler
    {
        void UpdateCuttingAction(int nAspectRatioMode);
        void Reset(int nAspectRatioMode, double fBorder);
    }

    public interface ILiveRotationActionHandler
    {
        void UpdateFreeRotation_ColorAction(System.Drawing.Color color);
        void UpdateFreeRotation_ModeAction(int nMode);
        void UpdateFreeRotation_RotateAction(double fAngleDegrees);
    }

    public interface ILiveResizingActionHandler
    {
        /// <summary>
        /// Takes a count and six fixed value slots rather than an array.
        /// </summary>
        int HandleSendData(int nValueCount, int nValue1, int nValue2, int nValue3, int nValue4, int nValue5, int nValue6);
    }

    public interface ILiveCircleToolActionHandler
    {
        int UpdateRadius(double fRadius);
        void Undo();
        int GetUndoCount();
    }

    public interface ILiveTextActionHandler
    {
        /// <summary>
        /// Has the same parameter list as UpdateWatermerkAction below, so the text and watermark
        /// panels pass identical data.
        /// </summary>
        int UpdateTextAction(watermarkMode nState, Peru.Uri imageUri, string sUsertext, string sFontName, int nFontStyle, int nTextColorARGB, int nOpacity, bool bKeepAspectRatio, bool bReloadImagePosition, bool bTakeOldSize);
    }

    public interface ILiveWatermarkActionHandler
    {
        int UpdateWatermerkAction(watermarkMode nState, Peru.Uri imageUri, string sUsertext, string sFontName, int nFontStyle, int nTextColorARGB, int nOpacity, bool bKeepAspectRatio, bool bReloadImagePosition, bool bTakeOldSize);
    }

    public interface ILiveImageEffectsActionHandler
    {
        void UpdateImageEffectsAction(string sEffectUri, bool bInvalidateControls);
    }

    public interface ILiveImageAgeActionHandler
    {
        /// <summary>
        /// ImageAgePanel sends all three flags on first show, slider and invalidate after a slider
        /// or colour-mode change, overlay and invalidate after an effect choice, and only the
        /// slider flag on apply.
        /// </summary>
        int UpdateImageAgeAction(bool bSliderUpdate, bool bOverlayUpdate, bool bInvalidateVisual, int nBrightness, int nContrast, int nColorMode, int nEffectMode);
    }

    public interface ILiveImageFrameActionHandler
    {
        int UpdateImageFrameAction(bool bOverlayUpdate, bool bInvalidateVisual, int nFrameMode);
    }

    public interface ILiveImageOverlayActionHandler
    {
        int UpdateImageOverlayAction(bool bInvalidateVisual, int nOverlayNumber);
    }
}
