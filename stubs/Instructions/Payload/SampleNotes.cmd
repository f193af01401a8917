@echo off
rem The main file of the sample product that the sample instruction installs.
echo Sample Notes 1.2.0
type "%~dp0readme.txt"
pause
