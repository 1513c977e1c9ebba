// One language file per value in Resources; the value is the index of its selector button.
public enum Locales
{
    en,
    de
}
