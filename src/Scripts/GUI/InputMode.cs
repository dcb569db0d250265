// The modes of interaction; the first three are the mode buttons (their value indexes per-mode arrays).
public enum InputMode
{
	Move = 0,
	Dig = 1,
	Structures = 2,
	HideAll,
	Calculating
}
