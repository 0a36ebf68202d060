/*
 * Lists four bookmark edits: adding or editing a link or a group.
 */
namespace Koran
{
	public enum BookmarkAction
	{
		AddLink,
		AddGroup,
		EditLink,
		EditGroup
	}
}
