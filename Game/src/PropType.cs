/// <summary>
/// The props. None means no prop; 暂无 marks a teaching demo that plays no move.
/// </summary>
public enum PropType
{
    None,
    Spin,
    刷新顺序,
    Laser,
    炸弹消除,
    震荡消除,
    暂无,
    ADLaser,
}
