namespace TalleZa.Shared.Model
{
    /// <summary>
    /// Not referenced by any other file.
    /// </summary>
    public class TodoItem
    {
        public int Id { get; set; }
        public string? Name { get; set; }
        public bool IsComplete { get; set; }
    }
}
