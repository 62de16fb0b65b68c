/*
 * Declares value types shared across the game. A cave coordinate struct can fold its position into
 * a single index. Enums marked as flags give one bit per action, cave-cell state, item property
 * and thing property, so values can be combined with |. Feedback, ItemId and ThingId number their
 * members one after another instead of by bit.
 */
using System;

public struct int3 {
	public int floor;
	public int row;
	public int col;
	public int3(int floor, int row, int col) {
		this.floor = floor;
		this.row = row;
		this.col = col;
	}
	/// <summary>
	/// The index is floor-major. With Dimension 10, (1,2,3) gives 100+20+3 = 123; indices are
	/// distinct only while row and col stay in 0 to Dimension-1.
	/// </summary>
	public static int Hash(int floor, int row, int col) {
		return (floor * Game.Dimension * Game.Dimension +
			row * Game.Dimension + col);
	}
	public int hash { get { return Hash (floor, row, col); } }
	public void Zero() { floor = row = col = 0; }
};

[Flags]
public enum ActionId
{
	None = 0,
	Forward       = 1 << 0,
	Backward      = 1 << 1,
	YawLeft       = 1 << 2,
	YawRight      = 1 << 3,
	Hover         = 1 << 4,
	Descend       = 1 << 5,
	Ascend        = 1 << 6,
	PitchDown     = 1 << 7,
	PitchUp       = 1 << 8,
	RollLeft      = 1 << 9,
	RollRight     = 1 << 10,
	AttachLine    = 1 << 11,
	CutLine       = 1 << 12,
	TakeRelic     = 1 << 13,
	SearchLine    = 1 << 14,

	LeftGauges    = 1 << 15,
	RightGauges   = 1 << 16,
	NextLight     = 1 << 17,
	PrevLight     = 1 << 18,
	NextTank      = 1 << 19,
	PrevTank      = 1 << 20,
	ToggleBreath  = 1 << 21,

	ShowKanjiHelp = 1 << 29,
	ShowKeyHelp   = 1 << 30,
	/// <summary>
	/// 1 &lt;&lt; 31 sets the sign bit of int, so Modifier's value is negative.
	/// </summary>
	Modifier      = 1 << 31,
	/// <summary>
	/// Length is 21, which is not a single bit: as flags it shares bits with Forward, YawLeft and
	/// Hover.
	/// </summary>
	Length        = 21,
}

[Flags]
public enum CaveFlags
{
	None          = 0,
	IsConnected   = 1 << 0,
	IsSilted      = 1 << 1,
	WillSilt      = 1 << 2,
	HasLine       = 1 << 3,
}

[Flags]
public enum Feedback
{
	None = 0,
	/// <summary>
	/// Values run 1, 2, 3 and so on rather than by powers of two, so each member is a distinct
	/// number, not a separate bit.
	/// </summary>
	LinePresent,
	LineAbsent,
	CantTie,
	Waiting,
	StartBreathing,
	StopBreathing,
	NeedAir,
	Dropped,
	NextTank,
	PrevTank,
	Length,
}

[Flags]
public enum ItemFlags
{
	None                = 0,
	IsEquipped          = 1 << 0,
	IsLeftArm           = 1 << 1,
	IsRightArm          = 1 << 2,
	IsMetric            = 1 << 3,
	ShowsTankPressures  = 1 << 4,
	ShowsDepth          = 1 << 5,
	ShowsDirection      = 1 << 6,
	ShowsTime           = 1 << 7,
	ShowsSafeFloor      = 1 << 8,
	ProvidesLight       = 1 << 9,
	CanCut              = 1 << 10,
	SiltScrew           = 1 << 11,
}

[Flags]
public enum ItemId
{
	None = 0,
	Harness,
	Regulator,
	Tank,
	Accessory,
	Gas,
	/// <summary>
	/// Length is 6, one past Gas.
	/// </summary>
	Length,
	/// <summary>
	/// All is 7, which as bits equals Harness | Regulator | Accessory.
	/// </summary>
	All = 7
}

[Flags]
public enum ThingFlags
{
	None                = 0,
	CanMove             = 1 << 0,
	CanTieLines         = 1 << 1,
	NeedsSiltScrews     = 1 << 2,
	CausesSilt          = 1 << 3,
	ProvidesAir         = 1 << 4,
}

public enum ThingId
{
	None                = 0,
	Player,
	Water,
	Stone,
	Mud,
	Ladder,
	Air,
	Silt,
	Bone,
	Shell,
	Skull,
	Pottery,
	Dish,
	/// <summary>
	/// Length is 13, counting every member above it, None included.
	/// </summary>
	Length,
}
