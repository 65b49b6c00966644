// Stand-in for the platform's WBizLogics.dll: an empty assembly. CheckDllsExisting requires the file beside
// the exe, and nothing calls into it.
