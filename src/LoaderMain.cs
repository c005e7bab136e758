/// <summary>
/// The main-menu loader; it loads as Loader does.
/// </summary>
public class LoaderMain : Loader
{
}
