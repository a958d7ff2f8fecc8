/*
 * Holds one shared MyApplication and one MyComputer, each created once when the static class is
 * first used, and returns those same instances from read-only static properties.
 */
namespace nitepr.My
{
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("MyTemplate", "8.0.0.0"), global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Never)]
    static class MyProject
    {
        private static readonly MyApplication m_Application = new MyApplication();
        private static readonly MyComputer m_Computer = new MyComputer();

        public static MyApplication Application
        {
            get { return m_Application; }
        }

        public static MyComputer Computer
        {
            get { return m_Computer; }
        }
    }
}
