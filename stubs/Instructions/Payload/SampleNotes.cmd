@echo off
echo Sample Notes 1.2.0
type "%~dp0readme.txt"
pause
