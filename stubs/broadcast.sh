#!/bin/bash
# Stand-in for a Pelnero server's broadcast: sends the server's name every second as one UDP datagram
# of '|'-separated fields, the name in the fourth, to port 6600 of ADDRESS (127.0.0.1 unless given).
# Usage: bash stubs/broadcast.sh NAME [ADDRESS]
while :; do
	printf 'Pelnero|Server|6600|%s' "$1" > "/dev/udp/${2:-127.0.0.1}/6600"
	sleep 1
done
