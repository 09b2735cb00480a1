/*
 * Quality levels and tonemapping choices as enums in the AmplifyColor namespace.
 */
namespace AmplifyColor
{
    public enum Quality
    {
        Mobile,
        Standard
    }

    public enum Tonemapping
    {
        Disabled,
        Photographic,
        FilmicHable,
        FilmicACES
    }
}
