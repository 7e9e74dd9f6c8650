        * = $1000
        .include "part.asm"             ; 77, found in include/ beside this file
        .incbin "sprite.dat"            ; 00 30 11 22 33 44
        .incbin "sprite.dat", 4         ; 33 44
        .incbin "sprite.dat", 2, 1      ; 11
        .incbin "sprite.dat", auto      ; 11 22 33 44 at $3000, the file's load address
