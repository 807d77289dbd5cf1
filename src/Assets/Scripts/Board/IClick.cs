/// <summary>
/// Click target for board elements, taking one or two integer values plus an optional click id.
/// </summary>
public interface IClick {
    void Click(int _info, int clickId = 0);
    void Click(int _inf1, int _inf2, int clickId = 0);
}
