#!/bin/sh
# Stand-in for an installed course app: writes the "executable" the hub launches (HUB_Main.LaunchApp,
# path from ConvertBuildInfoIntoExePath and BuildInfoHelper): <hub data dir>/<code>/<code>.exe, a shell
# script that starts this Player's course app as that course (mnemonic PRODUCT_CODE; pulse as the pulse
# survey's app: its loading leads to the Survey panel) with the hub's arguments.
# usage: stubs/Player/install-course.sh HUB_DATA_DIR PRODUCT_CODE [SERVER_URL]
# The course keeps its data in HUB_DATA_DIR_<code> (a sibling of the hub's, as Unity apps of one maker
# are), reads its typed commands from <code>/commands.txt when there (else none: it runs 1 s and quits)
# and writes its output to <code>/course.log.
set -e
[ $# -ge 2 ] || { echo "usage: $0 HUB_DATA_DIR PRODUCT_CODE [SERVER_URL]" >&2; exit 2; }
mkdir -p "$1/$2"
data=$(cd "$1" && pwd)
player=$(cd "$(dirname "$0")" && pwd)/bin/Debug/net10.0/Player.dll
exe="$data/$2/$2.exe"
pulse=; [ "$2" = pulse ] && pulse='--set "GetProgressFromServer.nextPanel = GeneralData/Canvas/Survey"'
cat > "$exe" <<SCRIPT
#!/bin/sh
cd "\$(dirname "\$0")"
in=/dev/null; [ -f commands.txt ] && in=commands.txt
exec dotnet "$player" course --server "${3:-http://127.0.0.1:5080}" --data "${data}_$2" --set "CourseDataLoader.courseData.CourseMnemonic = $2" $pulse "\$@" <"\$in" >>course.log 2>&1
SCRIPT
chmod +x "$exe"
echo "$exe"
