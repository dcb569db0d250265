/// <summary>
/// Cross-section kinds of the track; ObstacleSection starts with Invalid before any is recorded.
/// </summary>
public enum CrossSectionType
{
	Dam,
	Trench,
	Viaduct,
	ViaductDense,
	Tunnel,
	Invalid,
	OnlyCut,
	All
}
