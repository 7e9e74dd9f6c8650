        * = $1000
        .byte 1, 2, 3, 4
        .memory "fill", $1004, 2, $aa
        .memory "copy", $1000, 2, $1006
        .memory "move", $1002, 2, $1008
        .memory "replace", $1000, 10, $aa, $bb
        .memory "add", $1000, 1, 5
        .memory "sub", $1001, 1, 1
        .memory "shiftleft", $1006, 1, 2
        .memory "shiftright", $1007, 1, 1
        .memory "neg", $1008, 1
        .memory "xor", $1009, 1, $ff
        .memory "or", $1004, 1, $04
        .memory "and", $1005, 1, $0f
        .memorydump "dump.txt", $1000, 10
        .memorydump "dump.bin", $1000, 4, 1
        * = $100a
        .generate "sinwave", 0, 255, 8
        .generate "coswave", 0, 100, 4
        .generate "bouncewave", 0, 255, 4
        .generate "bouncewave", 0, 255, 4, 1
        .generate "bouncewave", 10, 100, 4, 1
