/// <summary>
/// Receives clicks on boards, question tiles and category columns from item scripts found beneath
/// it.
/// </summary>
public interface IManager
{
    void BoardClick(string name);
    void QuestionClick(int collum, int row);
    void CategorieClick(int collum);
}
