/// <summary>
/// the kind of question the Yes/No panel asks
/// </summary>
public enum PermissionType
{
}
