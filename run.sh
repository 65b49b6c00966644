#!/usr/bin/env bash
# Starts PDF_ForceCreator from out/ (or from the folder PDF_FORCECREATOR_DIR names) under Xvfb, with
# MONO_IOMAP=all for the program's backslash paths, passing its arguments on.
cd "$(dirname "$0")"
MONO_IOMAP=all exec xvfb-run -a mono "${PDF_FORCECREATOR_DIR:-$PWD/out}/PDF_ForceCreator.exe" "$@"
