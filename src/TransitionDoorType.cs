/// <summary>
/// The door transition kinds: opening, closing, or closing as an elevator.
/// </summary>
public enum TransitionDoorType
{
    ClosedToOpen,
    OpenToClosed,
    OpenToClosedElevator
}
