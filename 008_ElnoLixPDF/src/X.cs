namespace ElnoLix.PDF { public class X {} }
