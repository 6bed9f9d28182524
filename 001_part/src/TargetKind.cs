/*
 * Lists target kinds as named integers; None and plot both equal 0, so the two compare equal and
 * hold the same underlying value.
 */
namespace 流光游戏编辑器
{
	public enum TargetKind
	{
        None = 0,
        nil = -1,
        plot = 0,
        panel = 1,
        map = 2,
        Front = 3,
        role = 4,
        Switch = 5,
        method = 6,
        skill = 7,
        armed = 8,
        prop = 9,
        armeds = 10,
        friend = 11,
        Self = 12,
        Other = 13,
        Team = 14,
        your = 15,
        show = 16,
        stoory_plot = 17
	}
}
