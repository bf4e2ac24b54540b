// The example: see README. Filled in by the example issue.
public static class Program
{
    public static int Main(string[] args) => 0;
}
