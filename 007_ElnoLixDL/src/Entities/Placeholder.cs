namespace ElnoLix.DL.Entities { }
