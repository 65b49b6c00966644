// Stand-in for the platform's FileManager.dll: an empty assembly. CheckDllsExisting requires the file beside
// the exe, and nothing calls into it.
