namespace Photooptimizer.classes
{
    /// <summary>
    /// The main window's current tool; tm_unchanged keeps the mode that is active.
    /// </summary>
    public enum toolModes
    {
        tm_normal = 0,
        tm_unchanged,
        tm_LiveAction,
        tm_mixAction,
        tm_cut,
        tm_rotate,
        tm_freeRotate,
        tm_perspective,
        tm_resize,
        tm_redEye,
        tm_Bleaching,
        tm_CloneArea,
        tm_RemoveSpot,
        tm_text,
        tm_watermarkWindow,
        tm_imageEffectsWindow1,
        tm_multiImageEffectsWindow,
        tm_imageAgeWindow,
        tm_imageFrameWindow,
        tm_imageOverlayWindow,
        tm_LightCurves,
        tm_implode,
        tm_swirl,
        tm_shear,
        tm_wave,
    }
}
